/*
 * Publishes the server port by writing it to the registry session's CurrentUdpPort value when
 * Start is called.
 */
using NLog;
using Zenlelio.PA.Toolkit.Common.Registry;

namespace Zenlelio.PA.TWX.Shared.TrayIconAPI
{
    public class ServerPortWriter
    {
        private readonly int _port;
        private static readonly ILogger Log = LogManager.GetLogger("ServerPortWriter");

        public ServerPortWriter(int port)
        {
            this._port = port;
        }

        public void Start()
        {
            // The value is saved explicitly and the session is then disposed; nothing is written
            // before Start runs.
            using (var registrySession = new RegistrySession())
            {
                registrySession.CurrentUdpPort = _port;
                registrySession.Save();
            }
        }
    }
}
