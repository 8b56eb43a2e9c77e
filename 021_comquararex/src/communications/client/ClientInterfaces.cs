using System;
using com.quararex.common;
using com.quararex.types;

namespace com.quararex.communications.client
{
	/// <summary>
	/// Answers the native SDK's property read/write and service callbacks for the entities a
	/// client has bound (see TwApiWrapper).
	/// </summary>
	public interface IRequestHandler
	{
		RESTAPIConstants.StatusCode handlePropertyRead(String entityName, String propertyName, out InfoTable value);
		RESTAPIConstants.StatusCode handlePropertyWrite(String entityName, String propertyName, InfoTable value);
		RESTAPIConstants.StatusCode handleServiceRequest(String entityName, String serviceName, InfoTable parms, out InfoTable result);
	}

	/// <summary>The remote tunnels of the native SDK.</summary>
	public interface ITunnelManager
	{
		event EventHandler<TunnelStateEventArgs> TunnelStateChanged;
		void Initialize(ClientConfigurator config);
		void UpdateTunnelServerInfo(string host, ushort port, com.quararex.communications.common.SecurityClaims.TwPasswordDelegate appKeyCallback);
		void Shutdown();
		void StopTunnel(string id, string msg);
		void StopAllTunnels();
	}
}
