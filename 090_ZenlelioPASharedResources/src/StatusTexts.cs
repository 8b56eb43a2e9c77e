/*
 * Holds the English display texts: input hints, the headline, connection status messages, error
 * help texts with support footers, a remote session request and the opt-in steps. All are
 * compile-time constants, so referencing assemblies embed the values when they are built and must
 * be rebuilt to pick up a changed text.
 */
namespace Zenlelio.PA.Shared.Resources
{
  public class StatusTexts
  {
    public const string HINT_USER_TXTBOX = "Enter user name";
    public const string HINT_PWDBOX = "Enter password";
    public const string ServiceName = "ZENLELIO Predictive Service";
    /// <summary>
    /// Same text as ServiceName, but kept as a separate constant.
    /// </summary>
    public const string HEADLINE = "ZENLELIO Predictive Service";

    public const string MessageConnectedToPlatform = @"Connected to ZENLELIO Predictive Service";
    public const string PleaseEnterProxyPassword =
      @"Please enter your proxy password here:";

    /// <summary>
    /// These verbatim strings contain no escapes, so the @ prefix does not change their value.
    /// </summary>
    public const string LONG_DISCONNECTED_TO_AGENT =
      @"ZENLELIO Predictive Service not available";
    public const string MessageUnableToConnect =
      @"Unable to connect to ZENLELIO Predictive Service";
    public const string FOOTER_IT_DEPARTMENT =
      "In case of further questions please contact your local IT department";
    public const string FOOTER_ZENLELIO_SUPPORT =
      "In case of further questions please contact ZENLELIO Support";
    public const string MESSAGE_SELF_SERVICE =
      "Please check the following sources of error: " +
      "\n- Missing Internet connection " +
      "\n- Invalid Proxy Settings";
    /// <summary>
    /// Causes that need vendor help; pair it with FOOTER_ZENLELIO_SUPPORT. Each "\n-" starts a new
    /// bullet line.
    /// </summary>
    public const string MESSAGE_ZENLELIO_SUPPORT =
      "Please check the following sources of errror: " +
      "\n- SSL Certificate " +
      "\n- Invalid AppKey" +
      "\n- Corrupted files";

    public const string SUBTITLE_ZENLELIO_TECHNICIAN = "Remote Session requested";

    /// <summary>
    /// The double newline leaves a blank line before the ACCEPT instruction.
    /// </summary>
    public const string MessageRemoteSessionRequest =
      "A ZENLELIO service technician wants to start a remote session to assist you.\n" +
      "Please close all confidential data and follow the instructions on TeamViewer Service Page.\n\n" +
      "Click on ACCEPT to continue.";

    /// <summary>
    /// Same text as MessageUnableToConnect.
    /// </summary>
    public const string NOT_CONNECTED_TO_PLATFORM = "Unable to connect to ZENLELIO Predictive Service";

    /// <summary>
    /// Four numbered steps, each ending in a newline, so the text itself ends with a line break.
    /// </summary>
    public const string MessageOptIn =
      "Before you can benefit from the Remote Service Program we ask you to complete the following steps:\n\n" +
      "1. Activate the ZENLELIO Predictive Service as Windows administrator\n" +
      "2. Accept the terms & conditions\n" +
      "3. Set your proxy server configuration\n" +
      "4. Update your user information (optional)\n";
  }
}
