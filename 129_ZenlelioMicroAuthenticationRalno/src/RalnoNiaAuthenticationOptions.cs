namespace Zenlelio.Micro.Authentication.RalnoNia;

/// <summary>
/// Used to configure the RALNONIA Authentication Client. 
/// </summary>
public class RalnoNiaAuthenticationOptions
{
  /// <summary>
  /// OpenIdConfiguration
  /// </summary>
  public required string OpenIdConfiguration { get; set; }

  /// <summary>
  /// Required. To receive the client ID, contact the IdP admin or developer of the IdP.
  /// </summary>
  public required string ClientId { get; set; }

  /// <summary>
  /// Required. If the user is authenticated, this is the redirect URI to which the user is redirected. A valid redirect URI is required.
  /// </summary>
  public required string RedirectUri { get; set; }

  /// <summary>
  /// Required, same as redirect URI.
  /// </summary>
  public required string LogoutRedirectUri { get; set; }

  /// <summary>
  /// Required. The scope application requests. In this format: "openid profile email offline_access ralnonia:WEBAPI:ralnoniamgmt".
  /// </summary>
  public required string Scope { get; set; }

  /// <summary>
  /// Optional. Suggests whether the credentials should be entered every time.
  /// </summary>
  public bool ForceLoginPrompt { get; set; }
}
