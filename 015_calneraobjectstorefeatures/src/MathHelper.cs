using calnera.objectstore.features.impl.visitors;
using calnera.units;
using calnera.units.dimensions;
using NCalc;
using NCalc.Exceptions;
using NCalc.Handlers;
using NCalc.Visitors;
using System.Diagnostics.CodeAnalysis;

namespace calnera.objectstore.features;

public static class MathHelper
{
    #region Built-in NCalc functions

    // https://github.com/ncalc/ncalc/wiki/Functions
    internal const string AbsName = "Abs";
    internal const string AcosName = "Acos";
    internal const string AsinName = "Asin";
    internal const string AtanName = "Atan";
    internal const string Atan2Name = "Atan2";
    internal const string CeilingName = "Ceiling";
    internal const string CosName = "Cos";
    internal const string ExpName = "Exp";
    internal const string FloorName = "Floor";
    internal const string IEEERemainderName = "IEEERemainder";
    internal const string LnName = "Ln";
    internal const string LogName = "Log";
    internal const string Log10Name = "Log10";
    internal const string PowName = "Pow";
    internal const string RoundName = "Round";
    internal const string SignName = "Sign";
    internal const string SinName = "Sin";
    internal const string SqrtName = "Sqrt";
    internal const string TanName = "Tan";
    internal const string TruncateName = "Truncate";
    internal const string MaxName = "Max";
    internal const string MinName = "Min";
    internal const string IfsName = "ifs";
    internal const string IfName = "if";
    internal const string InName = "in";


    /// <summary>
    /// These names are used only for lookups; PrepareExpression never adds them to an Expression's
    /// function table.
    /// </summary>
    private static string[] NCalcBuiltInFunctionNames = 
        [
            AbsName, AcosName, AsinName, AtanName, Atan2Name, CeilingName, CosName, ExpName, FloorName, IEEERemainderName, LnName, LogName, Log10Name, PowName,
            RoundName, SignName, SinName, SqrtName, TanName, TruncateName, MaxName, MinName, IfsName, IfName, InName
        ];

    #endregion

    #region Our additional functions

    // Trigonometric functions
    internal const string AcoshName = "Acosh";
    internal const string AsinhName = "Asinh";
    internal const string AtanhName = "Atanh";
    internal const string CoshName = "Cosh";
    internal const string SinhName = "Sinh";
    internal const string TanhName = "Tanh";
    internal const string DegreesName = "Degrees";
    internal const string RadiansName = "Radians";
    // Hierarchy API functions
    internal const string ParentName = "Parent";
    internal const string ChildName = "Child";
    // Reference by ID functions
    internal const string ReferenceName = "Reference";

    /// <summary>
    /// Copied into each Expression by PrepareExpression, keyed by the name a formula calls.
    /// Degrees(PI) gives 180 and Radians(180) gives PI. The Parent, Child and Reference entries
    /// check their arguments instead of computing a value.
    /// </summary>
    private static Dictionary<string, ExpressionFunction> ObjectStoreBuiltInFunctions = new Dictionary<string, ExpressionFunction>()
    {
        { AcoshName, o => SingleDoubleArgFunction(o, AcoshName, MathCalls.Acosh) },
        { AsinhName, o => SingleDoubleArgFunction(o, AsinhName, MathCalls.Asinh) },
        { AtanhName, o => SingleDoubleArgFunction(o, AtanhName, MathCalls.Atanh) },
        { CoshName, o => SingleDoubleArgFunction(o, CoshName, Math.Cosh) },
        { SinhName, o => SingleDoubleArgFunction(o, SinhName, Math.Sinh) },
        { TanhName, o => SingleDoubleArgFunction(o, TanhName, Math.Tanh) },
        { DegreesName, o => SingleDoubleArgFunction(o, DegreesName, static d => d / Math.PI * 180) },
        { RadiansName, o => SingleDoubleArgFunction(o, RadiansName, static d => d * Math.PI / 180) },

        { ParentName, ParentDummy },
        { ChildName, ChildDummy },
        { ReferenceName, ReferenceDummy }
    };


    /// <summary>
    /// Shared argument check for Parent and Child. It accepts one to three arguments, checks the
    /// types of the second and third, and returns the value of the first. For example, Child(x,
    /// "part", 2) checks that "part" is a string and that 2 converts to an int, then returns the
    /// value of x.
    /// </summary>
    private static object ParentChildDummy(string functionName, FunctionData args)
    {
        int count = args.Count();
        switch (count)
        {
            case 1:
                return args.Evaluate(0);
            case 2:
                // Either attribute value id and child/contained object or attribute value ids 
                // Return the first argument because it exists, but we don't really want to calculate with it here
                object key = args.Evaluate(1);
                // A key that is not a string passes if Convert.ToInt32 succeeds on it, so 3 is
                // accepted. Any other value is reported as a formula evaluation error.
                if (key is not string)
                {
                    try
                    {
                        _ = Convert.ToInt32(key);
                    }
                    catch
                    {
                        throw new NCalcEvaluationException($"{functionName}() second argument must be a string or an integer.");
                    }
                }
                return args.Evaluate(0);
            case 3:
                // Three arguments are attribute value id, child/contained object name and object hierarchy level
                if (args.Evaluate(1) is not string)
                {
                    throw new NCalcEvaluationException($"{functionName}() second argument must be a string.");
                }
                try
                {
                    _ = Convert.ToInt32(args.Evaluate(2));
                }
                catch
                {
                    throw new NCalcEvaluationException($"{functionName}() third argument must be an integer.");
                }
                return args.Evaluate(0);
            default:
                throw new NCalcEvaluationException($"{functionName}() takes 1 to 3 arguments");
        }
    }

    private static object ParentDummy(FunctionData args) => ParentChildDummy(ParentName, args);

    private static object ChildDummy(FunctionData args) => ParentChildDummy(ChildName, args);

    /// <summary>
    /// Requires exactly two arguments, and the first must convert to Int64. It returns the value of
    /// the second argument.
    /// </summary>
    private static object ReferenceDummy(FunctionData args)
    {
        if (args.Count() != 2)
        {
            throw new NCalcEvaluationException("Reference() takes exactly 2 arguments.");
        }

        try
        {
            _ = Convert.ToInt64(args.Evaluate(0));
        }
        catch
        {
            throw new NCalcEvaluationException("Reference() first argument must be an id.");
        }

        return args.Evaluate(1);
    }

    #endregion

    #region Object store parameters

    /// <summary>
    /// Constants available to every formula. Each one carries the parameter type used when checking
    /// formulas and the dimension used by GetDimensions.
    /// </summary>
    private static Dictionary<string, (object Value, ParameterType ParameterType, Dimensions Dimension)> ObjectStoreBuiltInParameters = new Dictionary<string, (object Value, ParameterType ParameterType, Dimensions Dimension)>()
    {
        { "PI", (Math.PI, ParameterType.Numeric, KnownBaseDimensions.Dimensionless) },
        { "e", (Math.E, ParameterType.Numeric, KnownBaseDimensions.Dimensionless) }, // Euler's Constant
        { "g", (9.80665, ParameterType.Numeric, KnownDerivedDimensions.Acceleration) } // Standard gravity
    };

    public static IEnumerable<string> GetAllParameterNames() => ObjectStoreBuiltInParameters.Keys;
    public static bool ContainsParameter(string parameter)
    {
        if (ObjectStoreBuiltInParameters.ContainsKey(parameter))
        {
            return true;
        }
        return false;
    }
    #endregion

    #region Object store functions

    public static IEnumerable<string> GetAllFunctionNames() => NCalcBuiltInFunctionNames.Concat(ObjectStoreBuiltInFunctions.Keys);
    /// <summary>
    /// Exact, case-sensitive match against both name sets, since the array and the dictionary use
    /// default string equality. "Sqrt" is found, but "sqrt" is not.
    /// </summary>
    public static bool ContainsFunction(string function)
    {
        if (NCalcBuiltInFunctionNames.Contains(function))
        {
            return true;
        }
        if (ObjectStoreBuiltInFunctions.ContainsKey(function))
        {
            return true;
        }
        return false;
    }

    #endregion

    /// <summary>
    /// Writes into expression.Parameters and Functions, so the expression is left prepared and
    /// holds these placeholder values.
    /// </summary>
    public static void TestEvaluate(Expression expression)
    {
        foreach (var kv in GetParameterTypes(expression))
        {
            // Each placeholder matches the inferred type. A Numeric parameter becomes 1.0 and an
            // Id parameter becomes the int 1. An unknown type throws NotSupportedException before
            // any evaluation.
            expression.Parameters[kv.Key] = kv.Value switch
            {
                ParameterType.Boolean => true,
                ParameterType.Id => 1, // Id feature
                ParameterType.Numeric => 1d, // Double, Int32 or Int64 features (or static numerics)
                ParameterType.String => "test", // String feature
                _ => throw new NotSupportedException($"Parameter type {kv.Value} not supported.")
            };
        }
        // Runs after the placeholders are set, because GetParameterTypes leaves out the built-in
        // constants. PrepareExpression supplies those constants and the extra functions.
        PrepareExpression(expression);
        _ = expression.Evaluate();
    }

    /// <summary>
    /// Overwrites any entries with the same name already in the expression, so a formula parameter
    /// named g receives standard gravity.
    /// </summary>
    public static void PrepareExpression(Expression expression)
    {
        // Add internal parameters as value objects
        foreach (var kv in ObjectStoreBuiltInParameters)
        {
            expression.Parameters[kv.Key] = kv.Value.Value;
        }
        foreach (var kv in ObjectStoreBuiltInFunctions)
        {
            expression.Functions[kv.Key] = kv.Value;
        }
    }

    /// <summary>
    /// Throws an NCalc evaluation error unless exactly one argument is given, so Sinh(1, 2) fails.
    /// </summary>
    private static object SingleDoubleArgFunction(FunctionData args, string functionName, Func<double, double> func)
    {
        if (args.Count() != 1)
        {
            throw new NCalcEvaluationException($"{functionName}() takes exactly 1 argument");
        }

        // Converts using the current culture, NCalc's default evaluation culture, so a string
        // argument like "1,5" is read according to that culture.
        return func(Convert.ToDouble(args.Evaluate(0), System.Globalization.CultureInfo.CurrentCulture));
    }

    public static Dictionary<string, ParameterType> GetParameterTypes(Expression expression)
    {
        FeatureParameterTypeVisitor visitor = new();
        foreach (var builtIn in ObjectStoreBuiltInParameters)
        {
            // Built-in types are placed in the visitor's map before the walk and removed from the
            // result after it. The returned map therefore holds only the other names the visitor
            // records.
            visitor.ParameterTypes[builtIn.Key] = builtIn.Value.ParameterType;
        }
        // If NCalc produces no logical expression, the walk is skipped and the filtered result is
        // empty.
        _ = expression.GetLogicalExpression()?.Accept(visitor);
        // Return only feature parameters
        return visitor.ParameterTypes.Where(p => !ObjectStoreBuiltInParameters.ContainsKey(p.Key)).ToDictionary();
    }

    /// <summary>
    /// Parses the formula and lets the visitor choose the descriptors it references from features.
    /// A parse or visitor exception, or a null result, returns an empty array instead of
    /// propagating.
    /// </summary>
    public static IFeatureDescriptor<IFeature>[] GetObjectLevelFeatures(string formula, MathFeatureDescriptorWithIndex<IFeature>[] features)
    {
        try
        { 
            var expression = new Expression(formula);
            var visitor = new RequiredFeaturesVisitor(features);
            return expression.GetLogicalExpression()?.Accept(visitor)?.ToArray<IFeatureDescriptor<IFeature>>() ?? [];
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Merges the caller's dimensions with the built-in ones and walks the expression to infer the
    /// result's dimension. Returns null if no logical expression is produced. ToDictionary throws
    /// on duplicate keys, so a caller entry named PI, e or g raises ArgumentException.
    /// </summary>
    public static Dimensions? GetDimensions(this Expression expression, Dictionary<string, Dimensions>? parameterDimensions = null)
    {
        var expressionUnitVisitor = new ExpressionUnitVisitor
        {
            ParameterDimensions = (parameterDimensions ?? [])
                .Concat(ObjectStoreBuiltInParameters
                    .Select(p => new KeyValuePair<string, Dimensions>(p.Key, p.Value.Dimension)))
                .ToDictionary()
        };
        return expression.GetLogicalExpression()?.Accept(expressionUnitVisitor);
    }
}

public static class ParameterTypeExtensions
{
    /// <summary>
    /// Int32, Integer and Double members all accept a Numeric parameter. Any data type not listed
    /// returns false.
    /// </summary>
    public static bool IsCompatible(this ParameterType type, ValueDataType dataType) => dataType switch
    {
        ValueDataType.Int32 or ValueDataType.Integer or ValueDataType.Double => type is ParameterType.Numeric,
        ValueDataType.String => type is ParameterType.String,
        ValueDataType.Id => type is ParameterType.Id,
        ValueDataType.Boolean => type is ParameterType.Boolean,
        _ => false
    };
}
