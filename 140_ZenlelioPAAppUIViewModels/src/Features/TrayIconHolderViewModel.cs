/*
 * Window view model for the tray icon that exposes the tray controller and a list of debug
 * commands for the UI to bind. The constructor builds four debug commands. They exit the process,
 * push a TeamViewer session request screen with fixed sample data onto the agent connection
 * pipeline, push the legal permission request state, and toggle the SkipActivation developer
 * switch. Loading does no work and always reports success.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Zenlelio.PA.App.UI.ViewModels.Features.Legal;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
using Zenlelio.PA.Toolkit.Common.Utility;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels.Features
{
	[RegisterAs(InjectionType.Singleton, typeof(TrayIconHolderViewModel))]
	public class TrayIconHolderViewModel : WindowViewModel
	{
		/// <summary>
		/// Created lazily by the DebugCommands getter, so the constructor can add commands before
		/// anything assigns the collection.
		/// </summary>
		ObservableCollection<TextCommand> _debugCommands;
		readonly ILegalPermissionRequestStateFactory _legalPermissionRequestStateFactory;
		readonly IDeveloperController _developerController;
		ITrayIconController _controller;
		readonly IAgentConnectionPipeline _agentConnectionPipeline;
		readonly ITrayIconApiClientFactory _clientFactory;
		private bool _debugMenu;
		private ICommand _exitCommand;

		public TrayIconHolderViewModel(ILegalPermissionRequestStateFactory legalPermissionRequestStateFactory,
			IDeveloperController developerController,
			IBrowserService browserService,
			ITrayIconController controller,
			ILoader loader,
			IAgentConnectionPipeline agentConnectionPipeline,
			ITrayIconApiClientFactory clientFactory,
			IWindowService windowService)
			: base(loader, windowService)
		{
			_legalPermissionRequestStateFactory = legalPermissionRequestStateFactory ?? throw new ArgumentNullException(nameof(legalPermissionRequestStateFactory));
			_developerController = developerController ?? throw new ArgumentNullException(nameof(developerController));
			_controller = controller ?? throw new ArgumentNullException(nameof(controller));
			_agentConnectionPipeline = agentConnectionPipeline ?? throw new ArgumentNullException(nameof(agentConnectionPipeline));
			_clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));

			// Environment.Exit ends the process at once with exit code 0, without closing windows
			// first.
			DebugCommands.Add(new TextCommand(() =>
			{
				Environment.Exit(0);
			}, "Exit application"));

			DebugCommands.Add(new TextCommand(() =>
			{
				// Builds the request screen directly from fixed sample values instead of a request
				// received from the agent.
				_agentConnectionPipeline.PushState(new TeamViewerSessionRequestViewModel(new Request("nothanks", "debug user", "santa", 60_000), _clientFactory, browserService));
			},
			"Go to TeamViewer screen."));

			DebugCommands.Add(new TextCommand(() =>
			{
				_agentConnectionPipeline.PushState(_legalPermissionRequestStateFactory.Create());
			}, "Display permission window"));

			DebugCommands.Add(new TextCommand(() =>
			{
				// The new value is the negation of the stored switch; for example, false becomes
				// true.
				bool currentValue = !_developerController.GetSwitch(DeveloperSwitch.SkipActivation);
				_developerController.SetSwitch(DeveloperSwitch.SkipActivation, currentValue);
				// Index 3 is this command's own position because it is the fourth one added;
				// inserting a command ahead of it would relabel the wrong entry.
				DebugCommands[3].Text = $"Set \"SkipActivation\" {currentValue}";
			},
			$"Set \"SkipActivation\" {!_developerController.GetSwitch(DeveloperSwitch.SkipActivation)}"));
		}

		public ObservableCollection<TextCommand> DebugCommands
		{
			get => _debugCommands ?? (_debugCommands = new ObservableCollection<TextCommand>());
			set => SetValue(ref _debugCommands, value);
		}

		public ITrayIconController Controller
		{
			get => _controller;
			set => SetValue(ref _controller, value);
		}

		public bool DebugMenu
		{
			get => _debugMenu;
			set => SetValue(ref _debugMenu, value);
		}

		public ICommand ExitCommand
		{
			get => _exitCommand;
			set => SetValue(ref _exitCommand, value);
		}

        public override Task<bool> LoadAsync(bool firstTime)
        {
			return Task.FromResult(true);
        }
	}
}
