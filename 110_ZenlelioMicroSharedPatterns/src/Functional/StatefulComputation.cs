using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.SharedPatterns.Functional;

#region Stateful Computation Extensions

#region StatefulComputation

public static class StatefulComputation
{
    public static StatefulComputationResult<TValue, TState> Create<TValue, TState>(TValue v, TState s)
    {
        return new StatefulComputationResult<TValue, TState>(v, s);
    }
}

public static class StatefulComputationExtensions
{
    /// <summary>
    ///     Map stateful computation value
    /// <remarks>LINQ pattern: Select</remarks>
    /// </summary>
    /// <typeparam name="TInputValue">input value type.</typeparam>
    /// <typeparam name="TOutputValue">output value type.</typeparam>
    /// <typeparam name="TState">state type.</typeparam>
    /// <param name="input">input stateful computation.</param>
    /// <param name="function">project function.</param>
    /// <returns>output stateful computation.</returns>
    public static StatefulComputation<TOutputValue, TState> Map<TInputValue, TOutputValue, TState>(
        this StatefulComputation<TInputValue, TState> input, Func<TInputValue, TOutputValue> function)
    {
        // Builds a deferred computation; nothing runs until it is invoked with a state. The state
        // passes through Map untouched, and only the value is projected.
        return new StatefulComputation<TOutputValue, TState>(state =>
        {
            var inputResult = input(state);
            var result = function(inputResult.Value);
            return StatefulComputation.Create(result, inputResult.State);
        });
    }

    /// <summary>
    ///     Bind stateful computation function.
    /// </summary>
    /// <typeparam name="TInputValue">input value type.</typeparam>
    /// <typeparam name="TOutputValue">output value type.</typeparam>
    /// <typeparam name="TState">state type.</typeparam>
    /// <param name="input">input stateful computation.</param>
    /// <param name="function">project function.</param>
    /// <returns>output stateful computation.</returns>
    public static StatefulComputation<TOutputValue, TState> Bind<TInputValue, TOutputValue, TState>(
        this StatefulComputation<TInputValue, TState> input, Func<TInputValue, StatefulComputation<TOutputValue, TState>> function)
    {
        return new StatefulComputation<TOutputValue, TState>(state =>
        {
            var inputResult = input(state);
            // The state produced by the first computation feeds the next one, which is what orders
            // the steps; reusing the original state would drop the first step's changes.
            var result = function(inputResult.Value)(inputResult.State);
            return result;
        });
    }

    /// <summary>
    ///     Map stateful computation value
    /// </summary>
    /// <typeparam name="TInputValue">input value type.</typeparam>
    /// <typeparam name="TOutputValue">output value type.</typeparam>
    /// <typeparam name="TState">state type.</typeparam>
    /// <param name="input">input stateful computation.</param>
    /// <param name="function">project function.</param>
    /// <returns>output stateful computation.</returns>
    public static StatefulComputation<TOutputValue, TState> Select<TInputValue, TOutputValue, TState>(
        this StatefulComputation<TInputValue, TState> input, Func<TInputValue, TOutputValue> function)
    {
        return input.Map(function);
    }

    /// <summary>
    ///     Map stateful computation value.
    /// </summary>
    /// <typeparam name="TInputValue">input value type.</typeparam>
    /// <typeparam name="TIntermediateValue">intermediate value type.</typeparam>
    /// <typeparam name="TOutputValue">output value type.</typeparam>
    /// <typeparam name="TState">state type.</typeparam>
    /// <param name="input">input stateful computation.</param>
    /// <param name="bindFunction">bind function.</param>
    /// <param name="project">project function.</param>
    /// <returns>output stateful computation.</returns>
    public static StatefulComputation<TOutputValue, TState> SelectMany<TInputValue, TIntermediateValue, TOutputValue,
        TState>(this StatefulComputation<TInputValue, TState> input,
            Func<TInputValue, StatefulComputation<TIntermediateValue, TState>> bindFunction,
            Func<TInputValue, TIntermediateValue, TOutputValue> project)
    {
        // Keeps the input value v in scope so project can combine it with the intermediate result,
        // enabling multi-from query syntax.
        return input.Bind(v => bindFunction(v).Map(tr => project(v, tr)));
    }

    /// <summary>
    ///     Return stateful-computation.
    /// </summary>
    /// <typeparam name="TValue">value type.</typeparam>
    /// <typeparam name="TState">state type.</typeparam>
    /// <param name="value">target value .</param>
    /// <returns>stateful computation.</returns>
    public static StatefulComputation<TValue, TState> ToStatefulComputation<TValue, TState>(this TValue value)
    {
        // Wraps a value as a step that leaves the state unchanged.
        return new StatefulComputation<TValue, TState>(state => StatefulComputation.Create(value, state));
    }

    /// <summary>
    ///     Sequence.
    /// </summary>
    /// <typeparam name="TValue">value type.</typeparam>
    /// <typeparam name="TState">state type.</typeparam>
    /// <param name="inputCollection">stateful computation result collection.</param>
    /// <returns>stateful computation.</returns>
    public static StatefulComputation<IEnumerable<TValue>, TState> Sequence<TValue, TState>(
        this IEnumerable<StatefulComputation<TValue, TState>> inputCollection)
    {
        // Results keep input order; each computation runs on the state left by the one before.
        return inputCollection.Traverse<TValue, TValue, TState>((values, value) => values.Append(value));
    }

    public static StatefulComputation<IEnumerable<TValue>, TState> SequenceFlatten<TValue, TState>(
        this IEnumerable<StatefulComputation<IEnumerable<TValue>, TState>> inputCollection)
    {
        // Like Sequence, except each step yields a sequence and the results are concatenated into
        // one flat sequence.
        return inputCollection.Traverse<IEnumerable<TValue>, TValue, TState>((values1, values2) => values1.Concat(values2));
    }

    /// <summary>
    ///     Project and combine stateful computation value.
    /// </summary>
    /// <typeparam name="TInputValue">input value type.</typeparam>
    /// <typeparam name="TResultValue">output value type.</typeparam>
    /// <typeparam name="TState">state type.</typeparam>
    /// <param name="inputCollection">input stateful computation.</param>
    /// <param name="combine">project function.</param>
    /// <returns>output stateful computation.</returns>
    public static StatefulComputation<IEnumerable<TResultValue>, TState> Traverse<TInputValue, TResultValue, TState>(
        this IEnumerable<StatefulComputation<TInputValue, TState>> inputCollection,
        Func<IEnumerable<TResultValue>, TInputValue, IEnumerable<TResultValue>> combine)
    {
        // Folds left from an empty-result step; each Bind threads the state through in collection
        // order. An empty input leaves the state unchanged and returns an empty sequence.
        return inputCollection.Aggregate(
            new StatefulComputation<IEnumerable<TResultValue>, TState>(state => StatefulComputation.Create(Enumerable.Empty<TResultValue>(), state)),
            (soFar, current) => soFar.Bind(soFarValues => current.Map(currentValue => combine(soFarValues, currentValue))));
    }
}

/// <summary>
///     Stateful computation return value.
/// </summary>
/// <typeparam name="TValue">value type</typeparam>
/// <typeparam name="TState">state type</typeparam>
public readonly struct StatefulComputationResult<TValue, TState>
{
    public StatefulComputationResult(TValue value, TState state)
    {
        Value = value;
        State = state;
    }

    public TValue Value { get; }

    public TState State { get; }
}

#endregion

#endregion
