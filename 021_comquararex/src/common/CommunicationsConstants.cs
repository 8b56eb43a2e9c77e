/*
 * Holds two protocol version bytes, current and minimum, both set to 1.
 */
namespace com.quararex.common
{
    public class CommunicationsConstants
    {
        public static readonly byte CURRENT_PROTOCOL_VERSION = 1;
        public static readonly byte MINIMUM_PROTOCOL_VERSION = 1;
    }
}
