/*
 * Infers and checks types in an NCalc expression tree from the top down. Each node reads the type
 * its parent expects from the top of typeStack, checks that it can produce that type, and pushes
 * the types its children must produce before visiting them. The stack starts with Numeric, so a
 * whole expression must evaluate to a number. Each identifier takes the type expected where it
 * first appears, recorded in ParameterTypes, and a later use with another type throws. Any
 * mismatch throws NCalcEvaluationException, and ParameterTypes is never cleared between visits.
 */
using NCalc;
using NCalc.Exceptions;
using NCalc.Visitors;

using ValueType = NCalc.ValueType;

namespace calnera.objectstore.features.impl.visitors;

public sealed class FeatureParameterTypeVisitor : ILogicalExpressionVisitor<ParameterType>
{
    /// <summary>
    /// Maps each identifier name to the type inferred from its first use. It is filled as a side
    /// effect of visiting and can be read once the visit returns.
    /// </summary>
    public Dictionary<string, ParameterType> ParameterTypes { get; } = new();

    /// <summary>
    /// The top holds the type that the node being visited must return. Every push before visiting a
    /// child is matched by a pop after a successful visit, so the root Numeric entry stays at the
    /// bottom.
    /// </summary>
    private Stack<ParameterType> typeStack = new([ParameterType.Numeric]);


    /// <summary>
    /// Types an identifier from its context alone. In if(b, a, 1) at the root, b is recorded as
    /// Boolean and a as Numeric, so a later use of a in a boolean position throws.
    /// </summary>
    public ParameterType Visit(Identifier identifier)
    {
        var expected = typeStack.Peek();

        if (ParameterTypes.TryGetValue(identifier.Name, out var type))
        {
            if (type != expected)
            {
                throw new NCalcEvaluationException($"{identifier.Name} is used with different types.");
            }
        }
        else
        {
            ParameterTypes[identifier.Name] = expected;
        }

        return expected;
    }


    /// <summary>
    /// Requires every element to return the type already on top, without pushing a new one. The in
    /// function below pushes Numeric before visiting its parameter list this way.
    /// </summary>
    public ParameterType Visit(LogicalExpressionList list)
    {
        var expected = typeStack.Peek();

        foreach (var expression in list)
        {
            var result = expression.Accept((ILogicalExpressionVisitor<ParameterType>)this);

            if (result != expected)
            {
                throw new NCalcEvaluationException($"List contains different types.");
            }
        }

        return expected;
    }


    /// <summary>
    /// Not takes and returns Boolean, and every other unary operator, such as negation, is treated
    /// as Numeric in and out. The result is checked against the context before the operand is
    /// visited, so a wrong context is reported before any identifier inside is recorded.
    /// </summary>
    public ParameterType Visit(UnaryExpression expression)
    {
        var expected = typeStack.Peek();
        var result = ParameterType.Numeric;

        if (expression.Type == UnaryExpressionType.Not)
        {
            result = ParameterType.Boolean;
        }

        if (expected != result)
        {
            throw new NCalcEvaluationException($"Unary operator {expression.Type} returns {result.ToString().ToLower()} value.");
        }

        typeStack.Push(result);

        if (expression.Expression.Accept((ILogicalExpressionVisitor<ParameterType>)this) != result)
        {
            throw new NCalcEvaluationException($"Unary operator {expression.Type} requires {result.ToString().ToLower()} parameter.");
        }

        typeStack.Pop();

        return result;
    }


    /// <summary>
    /// Gives each operator a result type and operand types, checks the result against the context,
    /// then visits each operand under its own pushed type. Equality and ordering need numeric
    /// operands, so 'a' == 'b' throws, and only Like and NotLike take strings. An operator not
    /// listed keeps the expected type for the result and both operands.
    /// </summary>
    public ParameterType Visit(BinaryExpression expression)
    {
        var expected = typeStack.Peek();
        var result = expected;
        var left = expected;
        var right = expected;

        switch (expression.Type)
        {
            case BinaryExpressionType.And:
            case BinaryExpressionType.Or:
                left = right = result = ParameterType.Boolean;
                break;

            case BinaryExpressionType.Equal:
            case BinaryExpressionType.NotEqual:
            case BinaryExpressionType.In:
            case BinaryExpressionType.NotIn:
                result = ParameterType.Boolean;
                left = right = ParameterType.Numeric;
                break;

            case BinaryExpressionType.GreaterOrEqual:
            case BinaryExpressionType.Greater:
            case BinaryExpressionType.Lesser:
            case BinaryExpressionType.LesserOrEqual:
                result = ParameterType.Boolean;
                left = right = ParameterType.Numeric;
                break;

            case BinaryExpressionType.Plus:
            case BinaryExpressionType.Minus:
            case BinaryExpressionType.Times:
            case BinaryExpressionType.Div:
            case BinaryExpressionType.Modulo:
            case BinaryExpressionType.Exponentiation:
            case BinaryExpressionType.BitwiseAnd:
            case BinaryExpressionType.BitwiseOr:
            case BinaryExpressionType.BitwiseXOr:
            case BinaryExpressionType.LeftShift:
            case BinaryExpressionType.RightShift:
                left = right = result = ParameterType.Numeric;
                break;

            // In if(name like 'A%', 1, 0), name is recorded as String.
            case BinaryExpressionType.Like:
            case BinaryExpressionType.NotLike:
                result = ParameterType.Boolean;
                left = right = ParameterType.String;
                break;
        }

        if (expected != result)
        {
            throw new NCalcEvaluationException($"Binary operator {expression.Type} returns {result.ToString().ToLower()} value.");
        }

        // The left operand's type is pushed, then popped and replaced by the right operand's type,
        // so the right side never sees the left side's context.
        typeStack.Push(left);

        if (expression.LeftExpression.Accept((ILogicalExpressionVisitor<ParameterType>)this) != left)
        {
            throw new NCalcEvaluationException($"Binary operator {expression.Type} requires left a {left.ToString().ToLower()} parameter.");
        }

        typeStack.Pop();
        typeStack.Push(right);

        if (expression.RightExpression.Accept((ILogicalExpressionVisitor<ParameterType>)this) != right)
        {
            throw new NCalcEvaluationException($"Binary operator {expression.Type} requires right a {right.ToString().ToLower()} parameter.");
        }

        typeStack.Pop();

        return result;
    }


    /// <summary>
    /// The condition is visited under a pushed Boolean. After the pop the top is the type expected
    /// of the whole ternary, and both branches must produce it, so the context passes straight
    /// through to them.
    /// </summary>
    public ParameterType Visit(TernaryExpression expression)
    {
        typeStack.Push(ParameterType.Boolean);

        if (expression.LeftExpression.Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Boolean)
        {
            throw new NCalcEvaluationException($"Ternary operator requires first a boolean parameter.");
        }

        typeStack.Pop();

        var expected = typeStack.Peek();

        if (expression.MiddleExpression.Accept((ILogicalExpressionVisitor<ParameterType>)this) != expected)
        {
            throw new NCalcEvaluationException($"Ternary operator requires second a {expected.ToString().ToLower()} parameter.");
        }

        if (expression.RightExpression.Accept((ILogicalExpressionVisitor<ParameterType>)this) != expected)
        {
            throw new NCalcEvaluationException($"Ternary operator requires third a {expected.ToString().ToLower()} parameter.");
        }

        return expected;
    }


    /// <summary>
    /// Unknown function names fall through the switch. Their parameters are not visited, their
    /// identifiers get no type, and the expected type is returned unchanged.
    /// </summary>
    public ParameterType Visit(Function function)
    {
        var expected = typeStack.Peek();

        switch (function.Identifier.Name)
        {
            case "Abs":
            case "Acos":
            case "Asin":
            case "Atan":
            case "Cos":
            case "Sin":
            case "Tan":
            case "Sinh":
            case "Cosh":
            case "Tanh":
            case "Exp":
            case "Sqrt":
            case "Sign":
            case "Ceiling":
            case "Floor":
            case "Log10":
            case "Ln":
            case "Atanh":
            case "Asinh":
            case "Acosh":
            case "Radians":
            case "Degrees":
            case "Truncate":
                // Checks the count first, then the numeric context. No push is needed before
                // visiting the operand, because the top was just verified to be Numeric.
                if (function.Parameters.Count != 1)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires one parameter.");
                }

                if (expected != ParameterType.Numeric)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} returns a numeric value.");
                }

                if (function.Parameters[0].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Numeric)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires a numeric parameter.");
                }

                break;

            case "Log":
            case "Max":
            case "Min":
            case "Pow":
            case "Round":
            case "Atan2":
            case "IEEERemainder":
                // Two-argument functions such as Pow(x, 2) follow the same order, and both
                // parameters are visited under the Numeric already on top.
                if (function.Parameters.Count != 2)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires two parameters.");
                }

                if (expected != ParameterType.Numeric)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} returns a numeric value.");
                }

                if (function.Parameters[0].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Numeric)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires first a numeric parameter.");
                }

                if (function.Parameters[1].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Numeric)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires second a numeric parameter.");
                }

                break;

            case "if":
                // if(cond, a, b) works like the ternary: only the condition gets a pushed Boolean,
                // and both branches inherit the caller's context.
                if (function.Parameters.Count != 3)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires three parameters.");
                }

                typeStack.Push(ParameterType.Boolean);

                if (function.Parameters[0].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Boolean)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires first a boolean parameter.");
                }

                typeStack.Pop();

                if (function.Parameters[1].Accept((ILogicalExpressionVisitor<ParameterType>)this) != expected)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires second a {expected.ToString().ToLower()} parameter.");
                }

                if (function.Parameters[2].Accept((ILogicalExpressionVisitor<ParameterType>)this) != expected)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires third a {expected.ToString().ToLower()} parameter.");
                }

                break;

            case "ifs":
                // ifs takes condition and value pairs plus a final default, so counts 3, 5 and 7
                // pass while 1, 2 and 4 throw.
                if (function.Parameters.Count < 3 || function.Parameters.Count % 2 == 0)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires an uneven number of parameters.");
                }

                typeStack.Push(ParameterType.Boolean);

                // Conditions sit at even indices below the last one. With five parameters, indices
                // 0 and 2 are visited under Boolean. Error positions are reported one-based.
                for (int i = 0; i < function.Parameters.Count - 1; i += 2)
                {
                    if (function.Parameters[i].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Boolean)
                    {
                        throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires at position {i + 1} a boolean parameter.");
                    }
                }

                typeStack.Pop();

                // Values sit at odd indices, 1 and 3 for five parameters, and like the default at
                // the last index they must match the caller's context.
                for (int i = 1; i < function.Parameters.Count - 1; i += 2)
                {
                    if (function.Parameters[i].Accept((ILogicalExpressionVisitor<ParameterType>)this) != expected)
                    {
                        throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires at position {i + 1} a {expected.ToString().ToLower()} parameter.");
                    }
                }

                if (function.Parameters.Last().Accept((ILogicalExpressionVisitor<ParameterType>)this) != expected)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires at last a {expected.ToString().ToLower()} parameter.");
                }

                break;

            case "in":
                // The function returns a boolean and the whole list is checked as numeric, so all
                // parameters of in must be numbers.
                if (expected != ParameterType.Boolean)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} returns a boolean value.");
                }

                typeStack.Push(ParameterType.Numeric);
                function.Parameters.Accept((ILogicalExpressionVisitor<ParameterType>)this);
                typeStack.Pop();
                break;

            case "Parent":
            case "Child":
                // The first parameter takes the caller's context without a push and is visited
                // before the parameter count is examined.
                if (function.Parameters[0].Accept((ILogicalExpressionVisitor<ParameterType>)this) != expected)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires a {expected.ToString().ToLower()} parameter.");
                }

                // With two parameters the second may be a string or a number. It is tried under
                // String first, and if that returns another type or throws it is visited again
                // under Numeric. An unseen identifier passes the String attempt, so Parent(x, y)
                // records y as String.
                if (function.Parameters.Count == 2)
                {
                    var recheck = true;

                    typeStack.Push(ParameterType.String);

                    try
                    {
                        if (function.Parameters[1].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.String)
                        {
                            recheck = false;
                        }
                    }
                    catch
                    {
                        recheck = false;
                    }

                    typeStack.Pop();
                    typeStack.Push(ParameterType.Numeric);

                    if (!recheck && function.Parameters[1].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Numeric)
                    {
                        throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires second a string or numeric parameter.");
                    }

                    typeStack.Pop();
                }
                else if (function.Parameters.Count == 3)
                {
                    typeStack.Push(ParameterType.String);

                    if (function.Parameters[1].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.String)
                    {
                        throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires second a string parameter.");
                    }

                    typeStack.Pop();
                    typeStack.Push(ParameterType.Numeric);

                    if (function.Parameters[2].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Numeric)
                    {
                        throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires third a numeric parameter.");
                    }

                    typeStack.Pop();
                }
                else if (function.Parameters.Count != 1)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires one, two or three parameters.");
                }

                break;

            case "Reference":
                // Reference(id, value) needs an Id as its first parameter, which an integer
                // literal or an identifier satisfies. The second takes the caller's context, so
                // the call yields whatever type surrounds it.
                if (function.Parameters.Count != 2)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires two parameters.");
                }

                typeStack.Push(ParameterType.Id);

                if (function.Parameters[0].Accept((ILogicalExpressionVisitor<ParameterType>)this) != ParameterType.Id)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires first an id parameter.");
                }

                typeStack.Pop();

                if (function.Parameters[1].Accept((ILogicalExpressionVisitor<ParameterType>)this) != expected)
                {
                    throw new NCalcEvaluationException($"Function {function.Identifier.Name} requires second a {expected.ToString().ToLower()} parameter.");
                }

                break;
        }

        return expected;
    }


    /// <summary>
    /// Checks a literal against the context. Integers fit Numeric or Id, floats only Numeric,
    /// strings and chars only String, and booleans only Boolean. Value types not listed pass
    /// unchecked, and literals record nothing in ParameterTypes.
    /// </summary>
    public ParameterType Visit(ValueExpression expression)
    {
        var expected = typeStack.Peek();

        switch (expression.Type)
        {
            case ValueType.Integer:
                if (expected != ParameterType.Numeric && expected != ParameterType.Id)
                {
                    throw new NCalcEvaluationException($"A {expected.ToString().ToLower()} parameter is required.");
                }

                break;

            case ValueType.String:
            case ValueType.Char:
                if (expected != ParameterType.String)
                {
                    throw new NCalcEvaluationException($"A {expected.ToString().ToLower()} parameter is required.");
                }

                break;

            case ValueType.Float:
                if (expected != ParameterType.Numeric)
                {
                    throw new NCalcEvaluationException($"A {expected.ToString().ToLower()} parameter is required.");
                }

                break;

            case ValueType.Boolean:
                if (expected != ParameterType.Boolean)
                {
                    throw new NCalcEvaluationException($"A {expected.ToString().ToLower()} parameter is required.");
                }

                break;

            // Date and time literals are never allowed in a formula.
            case ValueType.DateTime:
            case ValueType.TimeSpan:
                throw new NCalcEvaluationException($"A {expected.ToString().ToLower()} parameter is required.");
        }

        return expected;
    }
}
