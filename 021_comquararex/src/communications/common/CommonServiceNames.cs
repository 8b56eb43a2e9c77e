namespace com.quararex.communications.common
{
    /// <summary>
    /// A class that contains constants for service names which are used internally
    /// at multiple levels of the protocol.
    /// </summary>
    public class CommonServiceNames
    {
        /**
         * The name of the service to get the Thing metadata
         */
        public const string GETMETADATA_SERVICE = "GetMetadata";

        /**
         * The name of the service to be called for a Thing to notify the receiver of a property update
         */
        public const string NOTIFYPROPERTYUPDATE_SERVICE = "NotifyPropertyUpdate";

        /**
         * The name of the service to enquire about current property subscriptions
         */
        public const string GETPROPERTYSUBSCRIPTIONS_SERVICE = "GetPropertySubscriptions";

        /**
         * The name of the service to enquire about current event subscriptions
         */
        public const string GETEVENTSUBSCRIPTIONS_SERVICE = "GetEventSubscriptions";

        /**
         * The name of the service to enquire about current edge things
         */
        public const string GETEDGETHINGS_SERVICE = "GetEdgeThings";
    }

}
