namespace Zenlelio.Micro.SharedPatterns.Functional.Option;

/// <summary>
/// Represents a non existend value (i.e. void)
/// </summary>
[DebuggerStepThrough]
public readonly struct None {
    internal static None Default { get; } = new None();

    public static bool operator ==(None left, None right)
        => left.Equals(right);

    public static bool operator !=(None left, None right)
        => !(left == right);

    public override bool Equals(object obj) {
        // A None equals any Option<> value by deferring to that option's own Equals.
        return obj switch {
            null => false,
            None _ => true,
            var _ when obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(Option<>) => obj.Equals(this),
            _ => false,
        };
    }

    /// <summary>
    /// Every None is equal to every other, so all share one hash code.
    /// </summary>
    public override int GetHashCode() => 0;

    public override string ToString() => nameof(None);
}

/// <summary>
/// Represents an existing value.
/// </summary>
[DebuggerStepThrough]
public readonly struct Some<T> {
    internal Some(T value) {
        // Null is rejected, so a Some always holds a value. The implicit conversion from null
        // throws too.
        Value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public T Value { get; }

    public static implicit operator Some<T>(T value) => new Some<T>(value);

    /// <summary>
    /// Calculates equality of two options.
    /// </summary>
    /// <param name="left">Left option</param>
    /// <param name="right">Right option</param>
    /// <returns>True if the options are equal, false otherwise.</returns>
    public static bool operator ==(Some<T> left, Some<T> right)
        => left.Equals(right);

    public static bool operator !=(Some<T> left, Some<T> right)
        => !(left == right);

    /// <inheritdoc cref="ToString"/>
    public override string ToString() => $"Some({Value})";

    /// <inheritdoc cref="Equals"/>
    public override bool Equals(object obj) {
        // A Some<T> of a different T never matches. An Option<T> decides equality itself.
        return obj switch {
            null => false,
            Some<T> other when Equals(other) => true,
            Option<T> other => other.Equals((object)this),
            _ => false,
        };
    }

    /// <summary>
    /// The hash comes from the value only, matching the equality rule.
    /// </summary>
    public override int GetHashCode() => EqualityComparer<T>.Default.GetHashCode(Value);

    private bool Equals(Some<T> other) => EqualityComparer<T>.Default.Equals(Value, other.Value);
}
