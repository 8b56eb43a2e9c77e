using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.browser.cloud
{
    /// <summary>
    /// The sign-in state of the cloud user that the trainers and the AI model store show and
    /// change; it tells its changes.
    /// </summary>
    public partial interface IAuthenticationSupport : INotifyPropertyChanged
    {
        bool IsAuthenticated { get; }

        string Username { get; }

        /// <summary>The address of the cloud service the user signs in to.</summary>
        string BaseUrl { get; }

        /// <summary>Signs in through the system browser; null when the user gave up.</summary>
        Task<bool?> LoginAsync(CancellationToken token = default);

        Task<bool> LogoutAsync();
    }
}
