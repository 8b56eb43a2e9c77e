/*
 * Holds one remote service session request: the customer link, timeout and requesting user, plus a
 * GUID that is returned to the platform.
 */
using NLog;
using System;

namespace Zenlelio.PA.TWX.Shared
{
    public class RemoteServiceRequestJob
    {
        public Guid id { get; private set; }
        public Int64 timeout { get; private set; }
        public Uri endCustomerLink { get; private set; }
        public string user { get; private set; }

        public RemoteServiceRequestJob(Uri endCustomerLink, Int64 timeout, string user)
        {
            id = Guid.NewGuid();
            this.endCustomerLink = endCustomerLink;
            this.timeout = timeout;
            this.user = user;
        }
    }
}
