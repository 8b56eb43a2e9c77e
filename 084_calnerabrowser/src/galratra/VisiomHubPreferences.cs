/*
 * Stores one hub profile's site and API addresses, the custom-API flag and the login credentials,
 * loading them from and writing them to a preferences node. The Guid names the node and also the
 * credential entry used when the Windows credential manager is enabled. A global flag on the root
 * node chooses where the username and password live: in that credential store, or in the node
 * itself with the password encrypted. Addresses read from a node get a trailing slash so that
 * relative routes resolve beneath them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using static calnera.Browser;
using calnera.browser.preferences;
using static calnera.BrowserUI;

namespace calnera.browser.galratra;
/// <summary>
/// Per-server hub settings: addresses, credentials and API mode, stored as a "Server" child node
/// under the "galratra" root.
/// </summary>
public class VisiomHubPreferences : RepositoryPreferences, IGalraTraRepositoryPreferences
{
	public const string HubPreferencesNodeKey = "galratra";
	public const string UseCustomApiAddresskey = "UsesCustomApiBaseAddress";
	public const string ServerKey            = "Server";
	public const string GuidKey              = "Guid";
	public const string AliasKey             = "Alias";
	public const string BaseAddressKey       = "BaseAddress";
	public const string ApiBaseAddressKey    = "ApiBaseAddress";
	public const string DownloadDirKey       = "DownloadDirectory";
	public const string UseCredentialManagerKey = "UseCredentialManager";
	public const string UsernameKey          = "Username";
	public const string PasswordKey          = "Password";

	/// <summary>
	/// Empty Guid and directory go through the base normalization, so a new profile gets a fresh
	/// Guid and the AppData download folder.
	/// </summary>
	public VisiomHubPreferences()
		: this(string.Empty, string.Empty, string.Empty, "New Server", string.Empty, string.Empty, string.Empty)
	{
	}

	public VisiomHubPreferences(IPreferencesNode node)
		: this(GetGuid(node), GetBaseAddress(node), GetApiBaseAddress(node), GetAlias(node), GetDownloadDirectory(node), GetUsername(node), GetPassword(node))
	{
		// Only this constructor reads the flag; the other constructors leave it false, Clone copies it,
		// and Persist writes that value back.
		UsesCustomApiBaseAddress = node.getBoolean(UseCustomApiAddresskey, false);
	}

	protected VisiomHubPreferences(string guid, string baseAddress, string apiBaseAddress, string alias,
	                               string downloadDirectory, string username, string password)
		: base(guid, alias, downloadDirectory)
	{
		BaseAddress = baseAddress;
		ApiBaseAddress = apiBaseAddress;
		Username = username;
		Password = password;
	}

	public string BaseAddress { get; set; }

	public string ApiBaseAddress { get; set; }

	public bool UsesCustomApiBaseAddress { get; private set; }

	public string Username { get; set; }

	public string Password { get; set; }

	/// <summary>
	/// The flag is read from the root node on every access and defaults to true when the key is
	/// absent.
	/// </summary>
	public static bool UseWindowsCredentialManager
	{
		get => PreferencesService.getPreferencesRootNode(HubPreferencesNodeKey).getBoolean(UseCredentialManagerKey, true);
	}

	public IGalraTraRepositoryPreferences Clone()
	{
		// The clone keeps the same Guid, so persisting it overwrites this profile's node and
		// credential.
		return new VisiomHubPreferences(Guid, BaseAddress, ApiBaseAddress, Alias, DownloadDirectory, Username,
		                                Password) { UsesCustomApiBaseAddress = UsesCustomApiBaseAddress };
	}

	public override void Persist()
	{
		var preferencesRootNode = PreferencesService.getPreferencesRootNode(HubPreferencesNodeKey);

		if (preferencesRootNode is not null)
		{
			var node = preferencesRootNode.GetChildren(ServerKey)
										.FirstOrDefault(node => node.getString(GuidKey, string.Empty)==Guid);

			// A profile that has never been saved gets a new Server node, which is keyed by its
			// Guid.
			if (node is null)
			{
				node = preferencesRootNode.AddChild(ServerKey);
				node.setString(GuidKey, Guid);
			}

			node.setString(AliasKey, Alias);
			node.setString(BaseAddressKey, BaseAddress);
			node.setString(ApiBaseAddressKey, ApiBaseAddress);
			node.setString(DownloadDirKey, DownloadDirectory);
			node.setBoolean(UseCustomApiAddresskey, UsesCustomApiBaseAddress);

			var targetName = GetCredentialTargetName(Guid);
			// The username and password go to one store only: the other store is neither written
			// nor cleared here.
			if (UseWindowsCredentialManager)
			{
				var credential = new Credential(targetName, Username, Protection.EncryptString(Password));
				credential.Persist();
			}
			else
			{
				node.setString(UsernameKey, Username);
				node.setEncryptedString(PasswordKey, Password);
			}
		}
	}

	public override void Invalidate()
	{
		// This only deletes the credential-store entry; the Server node itself is removed by the
		// service, not here.
		var credential = Credential.Read(GetCredentialTargetName(Guid));
		credential?.Delete();
	}

	private static string GetBaseAddress(IPreferencesNode node)
	{
		return EnsureTrailingSlash(node.getString(BaseAddressKey, string.Empty));
	}

	private static string GetApiBaseAddress(IPreferencesNode node)
	{
		return EnsureTrailingSlash(node.getString(ApiBaseAddressKey, string.Empty));
	}

	private static string GetUsername(IPreferencesNode node)
	{
		// The store used for reading depends on the global flag at load time, so credentials saved
		// under the other setting read back as empty.
		if (!UseWindowsCredentialManager)
		{
			return node.getString(UsernameKey);
		}
		var guid = node.getString(GuidKey, string.Empty);
		// Without a Guid there is no credential target name to look up, so the result is empty.
		if (string.IsNullOrEmpty(guid))
			return string.Empty;

		var credential = Credential.Read(GetCredentialTargetName(guid));
		if (credential is null)
			return string.Empty;

		return credential.Username;
	}

	private static string GetPassword(IPreferencesNode node)
	{
		if (!UseWindowsCredentialManager)
		{
			return node.getDecryptedString(PasswordKey);
		}
		var guid = node.getString(GuidKey, string.Empty);
		if (string.IsNullOrEmpty(guid))
			return string.Empty;

		var credential = Credential.Read(GetCredentialTargetName(guid));
		if (credential is null)
			return string.Empty;

		return Protection.DecryptString(credential.Password);
	}

	private static string EnsureTrailingSlash(string address)
	{
		if (address == string.Empty || address.EndsWith("/"))
			return address;

		return address + "/";
	}

	private static string GetCredentialTargetName(string guid)
	{
		// One credential per profile, for example "GalraTra:" followed by the Guid.
		return $"GalraTra:{guid}";
	}
}
