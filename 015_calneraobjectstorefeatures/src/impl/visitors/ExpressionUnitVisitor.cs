/*
 * Infers the physical dimensions of an NCalc expression by walking its tree from the bottom up.
 * Literals and identifiers supply dimensions, while operators and known functions combine them,
 * and anything unresolved or mismatched makes the whole result null. Exponents are the exception,
 * because VisitPow evaluates them as numbers. Callers fill ParameterDimensions first, and
 * identifiers missing from it have no dimensions.
 */
using NCalc;
using NCalc.Visitors;

using calnera.units.dimensions;

namespace calnera.objectstore.features.impl.visitors;

/// <summary>
/// An <see cref="ILogicalExpressionVisitor{Nullable{Dimensions}}"/> for obtaining the dimensions of the value produced when an NCalc expression is evaluated.
/// </summary>
/// <remarks>If the visit succeeds, the value-type dimensions of the expression is returned.<br/>
/// Otherwise <see langword="null"/> is returned.</remarks>
public sealed class ExpressionUnitVisitor : ILogicalExpressionVisitor<Dimensions?>
{
	/// <summary>
	/// The dictionary mapping variable names to dimensions.
	/// </summary>
	public required Dictionary<string, Dimensions> ParameterDimensions { get; init; }

	/// <inheritdoc />
	public Dimensions? Visit(Identifier identifier)
		=> ParameterDimensions.TryGetValue(identifier.Name, out var d) ? d : null;

	/// <inheritdoc />
	public Dimensions? Visit(LogicalExpressionList list)
	{
		// An empty list returns null. Every item must resolve to the same dimensions, and a single
		// unresolved or different item makes the whole list null.
		Dimensions? d = null;
		foreach(var expression in list)
		{
			var item = expression.Accept(this);
			if(item is not { } i)
				return null;

			if(d is null)
				d = i;
			else if(d != i)
				return null;
		}

		return d;
	}

	/// <inheritdoc />
	public Dimensions? Visit(UnaryExpression expression)
	{
		switch(expression.Type)
		{
			// Sign changes keep the dimensions; any other unary operator gives null.
			case UnaryExpressionType.Negate:
			case UnaryExpressionType.Positive:
				return expression.Expression.Accept(this);
			default:
				return null;
		}
	}

	/// <inheritdoc />
	public Dimensions? Visit(BinaryExpression expression)
	{
		switch(expression.Type)
		{
			case BinaryExpressionType.Plus:
			case BinaryExpressionType.Minus:
			{
				Dimensions? l = expression.LeftExpression.Accept(this);
				Dimensions? r = expression.RightExpression.Accept(this);
				// Both sides must have equal dimensions, and two nulls compare equal but still
				// give null.
				return l == r ? l : null;
			}
			case BinaryExpressionType.Div:
			{
				Dimensions? l = expression.LeftExpression.Accept(this);
				Dimensions? r = expression.RightExpression.Accept(this);
				return l is null || r is null ? null : Dimensions.Ratio(l.Value, r.Value);
			}
			case BinaryExpressionType.Times:
			{
				Dimensions? l = expression.LeftExpression.Accept(this);
				Dimensions? r = expression.RightExpression.Accept(this);
				return l is null || r is null ? null : Dimensions.Product(l.Value, r.Value);
			}
			// The caret is treated as a power here, the same as Exponentiation.
			case BinaryExpressionType.BitwiseXOr:
			case BinaryExpressionType.Exponentiation:
				return VisitPow(expression.LeftExpression, expression.RightExpression);
			// These operators keep the left operand's dimensions, and the right operand is never
			// visited.
			case BinaryExpressionType.Modulo:
			case BinaryExpressionType.LeftShift:
			case BinaryExpressionType.RightShift:
				return expression.LeftExpression.Accept(this);
			// Comparisons and logical operators yield booleans, which have no dimensions.
			default:
				return null;
		}
	}

	/// <inheritdoc />
	public Dimensions? Visit(TernaryExpression expression)
	{
		// Only the two branches must agree; the condition is not inspected.
		var l = expression.MiddleExpression.Accept(this);
		var r = expression.RightExpression.Accept(this);
		return l == r ? l : null;
	}

	/// <inheritdoc />
	public Dimensions? Visit(Function function)
	{
		switch(function.Identifier.Name)
		{
			// These functions keep the dimensions of their first argument, and any other arguments
			// are not checked.
			case "Abs":
			case "Ceiling":
			case "Floor":
			case "Round":
			case "Child":
			case "IEEERemainder":
			case "Truncate":
			case "Parent":
				return function.Parameters[0].Accept(this);
			case "Sqrt":
			{
				var d = function.Parameters[0].Accept(this);
				// Halves each exponent when both are even, so Length 2, Time 0 becomes Length 1,
				// Time 0; an odd exponent such as Length 3 gives null.
				return d is { } x && x.Length % 2 == 0 && x.Time % 2 == 0 ? new Dimensions(x.Length / 2, x.Time / 2) : null;
			}
			case "Max":
			case "Min":
			{
				var d1 = function.Parameters[0].Accept(this);
				var d2 = function.Parameters[1].Accept(this);
				return d1 == d2 ? d1 : null;
			}
			case "Pow":
				return VisitPow(function.Parameters[0], function.Parameters[1]);
			case "Reference":
				return function.Parameters[1].Accept(this);
			case "ifs":
			{
				// The last argument is the fallback and the results sit at odd indices. For
				// ifs(c1, a, c2, b, f), the loop checks a and b against f and skips the
				// conditions.
				var d = function.Parameters[^1].Accept(this);
				for(int i = 1; i < function.Parameters.Count - 1; i += 2)
				{
					var d2 = function.Parameters[i].Accept(this);
					if(d2 != d)
						return null;
				}
				return d;
			}
			case "if":
			{
				// Argument 0 is the condition, so only the two result arguments are compared.
				var d1 = function.Parameters[1].Accept(this);
				var d2 = function.Parameters[2].Accept(this);
				return d1 == d2 ? d1 : null;
			}
			default:
				return null;
		}
	}

	/// <inheritdoc />
	public Dimensions? Visit(ValueExpression expression)
	{
		switch(expression.Type)
		{
			case NCalc.ValueType.Integer:
			case NCalc.ValueType.Float:
				// Numeric literals are dimensionless, and a time span has a time exponent of 1.
				return new Dimensions();
			case NCalc.ValueType.TimeSpan:
				return new Dimensions(0, 1);
			case NCalc.ValueType.Boolean:
			case NCalc.ValueType.String:
			default:
				return null;
		}
	}

	private Dimensions? VisitPow(LogicalExpression left, LogicalExpression right)
	{
		var l = left.Accept(this);
		if(l is not { } d)
			return null;  // no dimension, bail early
		
		try
		{
			// The exponent is evaluated as a constant with an empty parameter set. An exponent
			// that cannot be computed this way throws, and the catch below returns null.
			var evaluator = new EvaluationVisitor(new(), new ExpressionEvaluationOptions(), System.Globalization.CultureInfo.CurrentCulture);
			if(right?.Accept(evaluator) is not { } evalObj)
				return null;
			// For example, an exponent of 2 gives Dimensions.Pow(d, 2.0) for the left operand's
			// dimensions.
			double evalDouble = Convert.ToDouble(evalObj);

			return Dimensions.Pow(d, evalDouble);
		}
		catch
		{
			return null;
		}
	}
}
