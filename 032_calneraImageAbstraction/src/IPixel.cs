using System;
using System.Linq;
using System.Reflection;

namespace calnera.ImageAbstraction
{

	/// <summary>
	/// Pixel interface with operators.
	/// </summary>
	public interface IPixel<TSelf>
		where TSelf : unmanaged, IPixel<TSelf>
	{
		double AverageGrayValue { get; }

		double MaxValue { get; }
	}

	/// <summary>
	/// The explicit conversion from double that every pixel type declares as its own static
	/// operator, reached from generic code.
	/// </summary>
	public static class PixelOperators<TSelf>
		where TSelf : unmanaged, IPixel<TSelf>
	{
		public static readonly Func<double, TSelf> FromDouble = Conversion<double, TSelf>();

		private static Func<TIn, TOut> Conversion<TIn, TOut>()
		{
			MethodInfo op = typeof(TSelf).GetMethods(BindingFlags.Public | BindingFlags.Static)
				.First(m => m.Name == "op_Explicit" && m.ReturnType == typeof(TOut) && m.GetParameters()[0].ParameterType == typeof(TIn));
			return (Func<TIn, TOut>)Delegate.CreateDelegate(typeof(Func<TIn, TOut>), op);
		}
	}
}
