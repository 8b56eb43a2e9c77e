/*
 * Notification state for an incoming remote session request. Accepting opens the request URL in
 * the browser and answers ACCEPTED; declining answers DECLINED; if neither happens within the
 * request timeout after the state is pushed, TIMEOUT is sent. The first of the three to swap
 * _decisionMade to 1 wins. A failed accept or decline send clears the flag again. Each successful
 * answer, and the timeout path in every case, publishes this state on WhenCompleted.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
using Zenlelio.PA.Toolkit.Common.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;

public class TeamViewerSessionRequestViewModel : InteractiveConnectionTextState, IVisionRequest, IDeferredComplete
{
    private static readonly ILogger Log = LogManager.GetLogger(nameof(TeamViewerSessionRequestViewModel));

    private readonly Request _request;
    private readonly ITrayIconApiClientFactory _trayIconApiClientFactory;
    private readonly IBrowserService _browserService;
    /// <summary>
    /// Holds 0 while the request is open and 1 once accept, decline or the timeout has claimed it.
    /// </summary>
    private int _decisionMade = 0;

    public TeamViewerSessionRequestViewModel(Request request, ITrayIconApiClientFactory trayIconApiClientFactory, IBrowserService browserService)
        : base(null)
    {
        _request = request ?? throw new ArgumentNullException(nameof(request));
        _trayIconApiClientFactory =
            trayIconApiClientFactory ?? throw new ArgumentNullException(nameof(trayIconApiClientFactory));
        _browserService = browserService ?? throw new ArgumentNullException(nameof(browserService));

        // The empty entry gives a blank line before the final instruction.
        MessageText = string.Join(
            "\n",
            "Remote Session requested",
            "A ZENLELIO service technician wants to start a remote session to assist you.",
            "Please close all confidential data and follow the instructions on TeamViewer Service Page.",
            string.Empty,
            "Click on ACCEPT to continue.");
        // The commands are built from the handler alone; repeated clicks are stopped by the flag
        // inside each handler.
        AcceptCommand = new TaskCommand(AcceptExecute);
        DeclineCommand = new TaskCommand(DeclineExecute);
    }

    public override TrayIconState Icon => TrayIconState.Blue;

    /// <inheritdoc />
    public override async void OnStatePushed()
    {
        base.OnStatePushed();
        _whenVisibleRequested.OnNext(this);
        // Timeout is used as milliseconds, and the wait starts after visibility was requested; a
        // value of 30000 waits 30 seconds.
        await Task.Delay(TimeSpan.FromMilliseconds(_request.Timeout));

        // Exchange sets 1 even when losing, which changes nothing because the flag was already 1.
        if (Interlocked.Exchange(ref _decisionMade, 1) == 1)
        {
            return;
        }

        Log.Debug("No decision was made prior to timeout duration.");

        try
        {
            // A new client is created for each answer and disposed after the send.
            using (ITrayIconApiClient client = await _trayIconApiClientFactory.CreateAsync())
            {
                await client.SendAsync(
                    new Response(
                        _request.Uuid,
                        Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession.RemoteSessionState
                            .TIMEOUT));
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occured while sending RemoteSession TIMEOUT response to platform.");
        }

        // Unlike accept and decline, the timeout path completes even when the send failed, and it
        // never clears the flag.
        _whenCompleted.OnNext(this);
    }

    /// <summary>
    /// Raised when the state is pushed, to request that it be shown.
    /// </summary>
    private ISubject<IVisionRequest> _whenVisibleRequested = new Subject<IVisionRequest>();

    private ISubject<IAgentConnectionState> _whenCompleted = new Subject<IAgentConnectionState>();

    private ICommand _acceptCommand;
    private ICommand _declineCommand;

    public ICommand AcceptCommand
    {
        get => _acceptCommand;
        set => SetValue(ref _acceptCommand, value);
    }

    public ICommand DeclineCommand
    {
        get => _declineCommand;
        set => SetValue(ref _declineCommand, value);
    }

    public IObservable<IVisionRequest> WhenVisibleRequested => _whenVisibleRequested;

    public IObservable<IAgentConnectionState> WhenCompleted => _whenCompleted;

    private async Task DeclineExecute(object arg)
    {
        // Same claim as the other paths; a click after a decision returns without sending.
        if (Interlocked.Exchange(ref _decisionMade, 1) == 1)
        {
            return;
        }

        Log.Debug("Decision was made to decline the request");

        try
        {
            using (ITrayIconApiClient client = await _trayIconApiClientFactory.CreateAsync())
            {
                await client.SendAsync(
                    new Response(
                        _request.Uuid,
                        Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession.RemoteSessionState
                            .DECLINED));
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occured while sending RemoteSession DECLINE response to platform.");
            // The flag is reset after a failed send so the user or the timeout can try again.
            // As in the accept path, the notification stays open after a failed decline.
            Interlocked.Exchange(ref _decisionMade, 0);
            return;
        }

        _whenCompleted.OnNext(this);
    }

    private async Task AcceptExecute(object arg)
    {
        if (Interlocked.Exchange(ref _decisionMade, 1) == 1)
        {
            return;
        }

        Log.Debug("Decision was made to accept the request");

        // The URL opens before the answer is sent, so a failed send followed by a retry opens it
        // again.
        _browserService.OpenUrl(_request.Url);

        try
        {
            using (ITrayIconApiClient client = await _trayIconApiClientFactory.CreateAsync())
            {
                await client.SendAsync(
                    new Response(
                        _request.Uuid,
                        Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession.RemoteSessionState
                            .ACCEPTED));
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occured while sending RemoteSession ACCEPT response to platform.");
            Interlocked.Exchange(ref _decisionMade, 0);
            return;
        }

        // Completion follows only a successful ACCEPTED send.
        _whenCompleted.OnNext(this);
    }
}
