/*
 * Keeps the in-memory list of hub connectors and tracks which one is the default, mirroring both
 * in the "Server" child nodes under the hub preferences root. The constructor rebuilds the list
 * from those nodes, one connector per node, and restores the default from the node whose IsDefault
 * flag is set. Setting a default rewrites the IsDefault flag on every node. Removing a connector
 * deletes its node, its stored credential and its list entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using static calnera.Browser;
using calnera.browser.preferences;
using Microsoft.Extensions.Logging;
using ElnoNo.Client;

namespace calnera.browser.galratra;

public class GalraTraService : IGalraTraService
{
	private static readonly ILogger Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	private IGalraTraConnector                     defaultServer;
	private ObservableCollection<IGalraTraConnector> servers = new();

	public GalraTraService()
	{
		InitConnectors();
	}

	public IGalraTraConnector GetDefaultServer()
	{
		return defaultServer;
	}

	public void SetDefaultServer(IGalraTraConnector connector)
	{
		defaultServer = connector;
		// Leaves no node flagged if the connector has no preferences node with that Guid, for
		// example one added without persisting.
		SetAsDefault(defaultServer.Preferences?.Guid);
	}

	public List<IGalraTraConnector> GetServers()
	{
		// Returns a copy, so callers cannot change the service's list through it.
		return servers.ToList();
	}

	public void Add(IGalraTraConnector repository, bool persist = false)
	{
		// Adding only touches the in-memory list unless persist is set, and duplicates are not
		// checked.
		servers.Add(repository);

		if (persist) repository.Preferences.Persist();
	}

	public void Remove(IGalraTraConnector repository)
	{
		var preferencesRootNode = PreferencesService.getPreferencesRootNode(VisiomHubPreferences.HubPreferencesNodeKey);

		// When a preferences root exists but holds no node with this Guid, the method returns
		// early and the connector stays in the list; with no root at all it is still removed from
		// the list.
		if (preferencesRootNode is not null)
		{
			var serverPreferencesNode = preferencesRootNode.GetChildren("Server")
														 .FirstOrDefault(node => node.getString("Guid", "")==repository.Preferences.Guid);

			if (serverPreferencesNode is not null)
			{
				preferencesRootNode.RemoveChild(serverPreferencesNode);
			}
			else
			{
				Logger.Warn("Could not find Preferences for calnera Hub");
				return;
			}
		}

		servers.Remove(repository);
		// Clears the default so that GetDefaultServer does not return a connector that was
		// removed.
		if (defaultServer == repository) defaultServer = null;
		repository.Preferences.Invalidate();
	}

	internal void InitConnectors()
	{
		// Clearing first lets this method be called again without duplicating connectors.
		servers.Clear();
		var preferencesRootNode = PreferencesService.getPreferencesRootNode(VisiomHubPreferences.HubPreferencesNodeKey);
		if (preferencesRootNode is not null)
		{
			var serverPreferencesNodes = preferencesRootNode.GetChildren("Server");
			var connectors = serverPreferencesNodes.Select(node => new GalraTraConnector(new VisiomHubPreferences(node)));
			foreach (var connector in connectors)
			{
				Add(connector);
			}
			// If several nodes carry IsDefault, the first one wins.
			var defaultPreferencesNode = serverPreferencesNodes.FirstOrDefault(s => s.getBoolean("IsDefault", false));
			if(defaultPreferencesNode is null) return;
			var defaultGuid = defaultPreferencesNode.getString("Guid", string.Empty);
			SetDefaultServer(GetConnectorByGuid(defaultGuid));
		}
		else
		{
			Logger.Warn("Could not find Preferences for calnera Hub");
		}
	}

	private void SetAsDefault(string guid)
	{
		var preferencesRootNode = PreferencesService.getPreferencesRootNode(VisiomHubPreferences.HubPreferencesNodeKey);

		if (preferencesRootNode is not null)
		{
			var serverPreferencesNodes = preferencesRootNode.GetChildren("Server");
			foreach (var serverPreferencesNode in serverPreferencesNodes)
			{
				// Every node is reset before one is flagged, so at most one node ends up marked as
				// default.
				serverPreferencesNode.setBoolean("IsDefault", false);
			}
		}
		var defaultPreferencesNode = GetPreferenceByGuid(guid);
		defaultPreferencesNode?.setBoolean("IsDefault", true);
	}

	private IPreferencesNode GetPreferenceByGuid(string guid)
	{
		var preferencesRootNode = PreferencesService.getPreferencesRootNode(VisiomHubPreferences.HubPreferencesNodeKey);
		return preferencesRootNode?.GetChildren("Server").FirstOrDefault(s => s.getString("Guid", string.Empty) == guid);
	}

	private IGalraTraConnector? GetConnectorByGuid(string guid)
	{
		return servers?.FirstOrDefault(r => r.Preferences.Guid==guid);
	}
}
