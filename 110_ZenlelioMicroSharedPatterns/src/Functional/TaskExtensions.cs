/*
 * Lets tasks be chained functionally: Map and Bind add continuations that pass values forward and
 * turn faults or cancellation into faulted tasks. Assert, TeeSync, ForEach and Match are built on
 * them. Sequence gathers many tasks into one ordered result, Apply feeds task-held arguments to
 * task-held functions, and Select/SelectMany enable LINQ query syntax over tasks.
 */
namespace Zenlelio.Micro.SharedPatterns.Functional;

public static class TaskExtensions {
    public static Task<T> ToTask<T>(this T val) => Task.FromResult(val);

    /// <summary>
    /// A value becomes a completed task and an exception becomes a faulted one.
    /// </summary>
    public static Task<T> ToTask<T>(this Exceptional<T> val) =>
        val.Match((v) => v.ToTask(), Task.FromException<T>);

    public static Task<TResult> Map<TValue, TResult>(
        this Task<TValue> tv, Func<TValue, TResult> f) =>
        tv.ContinueWith((t) => {
            // The switch is on the negated flag. A source that is neither faulted nor canceled
            // maps through f, cancellation becomes a new OperationCanceledException, and a fault
            // passes on its base exception. Unwrap flattens the inner Task<Task>.
            return !t.IsFaulted switch {
                true => !t.IsCanceled switch {
                    true => Task.FromResult(f(t.Result)),
                    false => Task.FromException<TResult>(new OperationCanceledException()),
                },
                false => Task.FromException<TResult>(tv.Exception?.GetBaseException() ?? new InvalidOperationException("Task was faulted, but had no exception.")),
            };
        }, TaskContinuationOptions.ExecuteSynchronously).Unwrap();

    /// <summary>
    /// Unlike the one-function Map, a fault is handed to faulted as the first inner exception.
    /// NotOnCanceled leaves the returned task canceled when the source is canceled.
    /// </summary>
    public static Task<TResult> Map<TValue, TResult>(
        this Task<TValue> tv, Func<TValue, TResult> completed, Func<Exception, TResult> faulted) =>
        tv.ContinueWith((t) => t.IsFaulted switch {
            true => faulted(t.ExtractException()),
            false => completed(t.Result),
        }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Current);

    public static Task<TResult> Bind<TValue, TResult>(
        this Task<TValue> tv, Func<TValue, Task<TResult>> f) =>
        tv.ContinueWith((t) => {
            // Same branching as Map, except that f already returns a task, which Unwrap flattens.
            return !t.IsFaulted switch {
                true => !t.IsCanceled switch {
                    true => f(t.Result),
                    false => Task.FromException<TResult>(new OperationCanceledException()),
                },
                false => Task.FromException<TResult>(tv.Exception?.GetBaseException() ?? new InvalidOperationException("Task was faulted, but had no exception.")),
            };
        }, TaskContinuationOptions.ExecuteSynchronously).Unwrap();

    public static Task<TResult> Bind<TValue, TResult>(
        this Task<TValue> tv, Func<TValue, Exceptional<TResult>> f) => 
        tv.Bind((v) => f(v).ToTask());

    /// <summary>
    /// The expression is compiled again for each value, and its text appears in the failure
    /// message.
    /// </summary>
    public static Task<TInput> Assert<TInput>(this Task<TInput> input, Expression<Predicate<TInput>> predicate) =>
        input.Bind((value) => predicate.Compile()(value) switch {
            true => value.ToTask(),
            false => Task.FromException<TInput>(new ArgumentException($"Failed to assert condition {predicate}.")),
        });

    public static Task<TInput> Assert<TInput>(this Task<TInput> input, Predicate<TInput> predicate, Func<TInput, Exception> exception) =>
        input.Bind((value) => predicate(value) switch {
            true => value.ToTask(),
            false => Task.FromException<TInput>(exception(value)),
        });

    public static Task<TResult> Unwrap<TResult>(this Task<Exceptional<TResult>> tv) =>
        tv.Bind((v) => v.ToTask());

    public static Task<ReturnUnit> ForEach<TValue>(
        this Task<TValue> tv, Action<TValue> a) =>
        tv.Map(a.ToFunc());

    /// <summary>
    /// Each continuation writes to its own captured slot, so results keep input order whatever
    /// order the tasks finish in. Interlocked.Increment lets only the last success complete the
    /// task; for example, three tasks complete it on the third increment. The first fault or
    /// cancellation wins through the Try setters.
    /// </summary>
    public static Task<IEnumerable<T>> Sequence<T>(this IEnumerable<Task<T>> seq) {
        var completionSource = new TaskCompletionSource<IEnumerable<T>>();
        var tasks = seq.ToArray();
        var result = new T[tasks.Length];
        // An empty input has no continuation to complete it, so it completes at once with an empty
        // array.
        if (tasks.Length == 0) {
            completionSource.SetResult(result);
        }
        int i = 0;
        int filled = 0;
        foreach (var p in tasks) {
            var index = i++;
            p.ContinueWith((t) => {
                if (t.IsFaulted) {
                    completionSource.TrySetException(t.Exception.GetBaseException());
                    return;
                }
                if (t.IsCanceled) {
                    completionSource.TrySetCanceled();
                    return;
                }
                result[index] = t.Result;
                if (Interlocked.Increment(ref filled) == result.Length) {
                    completionSource.SetResult(result);
                }
            });
        }
        return completionSource.Task;
    }

    public static Task<T> TeeSync<T>(this Task<T> task, Action<T> action) =>
        task.Map((v) => {
            action(v);
            return v;
        });

    //return a task so that the exception is correctly transfered
    public static Task Match<T>(this Task<T> task, Action<T> completed, Action<Exception> faulted) =>
        task.Map(completed.ToFunc(), faulted.ToFunc());
    
    private static Exception ExtractException(this Task t) =>
        t.Exception?.InnerException switch {
            null when t.Exception is null => throw new InvalidOperationException("Task with AggregateException expected."),
            null => throw new InvalidOperationException("Task with Exception expected."),
            var exception => exception,
        };

    /// <summary>
    /// Given state s, runs the computation once the task yields it. The value task and the state
    /// task both come from that one mapped task, and combine turns the state task back into a
    /// TState.
    /// </summary>
    public static StatefulComputation<Task<TValue>, TState> Sequence<TValue, TState>(
        this Task<StatefulComputation<TValue, TState>> @this, Func<Task<TState>, TState> combine) =>
        new((TState s) => {
            var computation = @this.Map((c) => c(s));
            return StatefulComputation.Create(computation.Map((r) => r.Value), combine(computation.Map((r) => r.State)));
        });

    /// <summary>
    /// Waits for both tasks. A failure in either rethrows its base exception and faults the
    /// continuation; otherwise the function is applied to the parameter.
    /// </summary>
    public static Task<TReturn> Apply<TParameter, TReturn>(this Task<Func<TParameter, TReturn>> ft, Task<TParameter> pt) =>
        Task.WhenAll([pt, ft]).ContinueWith((t) => {
            return t.Exception switch {
                null => ft.Map((f) => f(pt.Result)),
                _ => throw t.Exception.GetBaseException(),
            };
        }).Unwrap();

    /// <summary>
    /// Partially applies the first argument, giving a function that waits for T2. On failure the
    /// returned function throws the base exception when it is invoked, instead of the task
    /// faulting.
    /// </summary>
    public static Task<Func<T2, TReturn>> Apply<T1, T2, TReturn>(
        this Task<Func<T1, T2, TReturn>> ft, Task<T1> pt1) =>
        Task.WhenAll([pt1, ft]).ContinueWith((t) => {
            return t.Exception switch {
                null => ft.Bind((f) => pt1.Map((p1) => new Func<T2, TReturn>((p2) => f(p1, p2)))),
                _ => Task.FromResult(new Func<T2, TReturn>((_) => throw t.Exception.GetBaseException())),
            };
        }).Unwrap();

    public static Task<TReturn> Select<TValue, TReturn>(
        this Task<TValue> @this, Func<TValue, TReturn> f) =>
        @this.Map(f);
    
    public static Task<TReturn> SelectMany<TValue, TReturn>(
        this Task<TValue> @this, Func<TValue, Task<TReturn>> f) =>
        @this.Bind(f);

    /// <summary>
    /// Supports from-from-select queries: with v=2, bind yielding 3 and project v*r, the result is
    /// 6.
    /// </summary>
    public static Task<TReturn> SelectMany<TValue, TIntermediate, TReturn>(
        this Task<TValue> @this, Func<TValue, Task<TIntermediate>> bind, Func<TValue, TIntermediate, TReturn> project) =>
        @this.Bind((v) => bind(v).Map((r) => project(v, r)));
}
