/*
 * View model for a login and logout popup. Its single command closes the popup and then toggles
 * the authentication state through the injected authentication support.
 */
using System;
using System.Threading;
using System.Windows;

using calnera.browser.cloud;
using Vision.Wpf.Controls;


namespace AITrainings {
  public class LogInOutPopupViewModel : PropertyChangedModel {
    public Action Close { get; set; }
    public IAuthenticationSupport Auth { get; }
    public IRelayCommand LoginLogoutCommand { get; }

    public LogInOutPopupViewModel(IAuthenticationSupport authenticationSupport) {
      Auth = authenticationSupport;
      LoginLogoutCommand = RelayCommand.Create (ExecuteLoginLogout);
    }

    /// <summary>
    /// The popup is closed before the awaited call starts, so it does not stay open while
    /// authentication runs. A false result from either call shows the error box; true or null shows
    /// nothing.
    /// </summary>
    async void ExecuteLoginLogout(){
      if(Close != null){
        Close.Invoke();
      }
      bool? loggedIn;
      if (Auth.IsAuthenticated) {
        loggedIn = await Auth.LogoutAsync();
      } else {
        loggedIn = await Auth.LoginAsync(CancellationToken.None);
      }
      if(loggedIn == false){
        MessageBox.Show("Could not login to calnera Cloud.", "Login failed", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
  }
}
