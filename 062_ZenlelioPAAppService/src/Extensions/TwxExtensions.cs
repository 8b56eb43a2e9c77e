using com.quararex.types;
using com.quararex.types.primitives;

namespace Zenlelio.PA.App.Service.Extensions
{
    public static class TwxExtensions
    {
        /// <summary>
        /// Wraps the string in a QuaraRex StringPrimitive so it can be passed where the SDK
        /// expects an IPrimitiveType.
        /// </summary>
        public static IPrimitiveType ToTwx(this string source)
        {
            IPrimitiveType twxType = new StringPrimitive(source);

            return twxType;
        }
    }
}
