namespace Zenlelio.Micro.SharedPatterns.Functional;


/// <summary>
/// This delegate describes that something can give values out when requested, with the given matching state, and then provide
/// potential new state.
/// </summary>
/// <typeparam name="TState">The state type that the function accepts.</typeparam>
/// <typeparam name="TValue">The value that the function produces.</typeparam>
/// <param name="state">The state that the function accepts.</param>
/// <returns>
/// A <see cref="StatefulComputationResult{TState, TValue}"/> for this
/// computation with the given state.
/// </returns>
public delegate StatefulComputationResult<TValue, TState> StatefulComputation<TValue, TState>(TState state);

/// <summary>
/// This delegate describes that something can give values out when requested, and possibly throw exceptions.
/// If no exception is thrown, it succeeded.
/// </summary>
/// <typeparam name="T">The value that it can produce</typeparam>
/// <returns>A value wrapper indicating success or failure of the function.</returns>
public delegate Exceptional<T> TryExceptional<T>();
