/*
 * Settings tab that edits customer contact details fetched from the agent and sends edits back.
 * Loading stores the fetched record as a baseline and fills the bound properties. A throttled
 * property-change subscription compares those properties against the baseline to set HasChanges
 * and re-run validation. Committing checks completeness first and, unless forced, raises a
 * completion request instead of sending.
 */
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Toolkit.Common.Extensions;
using Zenlelio.PA.Toolkit.Common.Utility;
using Zenlelio.PA.Toolkit.Common.Validation;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Dependencies;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
	[RegisterAs(InjectionType.Singleton, typeof(ISettingsTab))]
	public class CustomerInformationViewModel : SettingsTabViewModelBase
    {
		readonly ITrayIconApiClientFactory _clientFactory;
		readonly IUserChoiceManager _choiceManager;
		private static readonly ILogger Log = LogManager.GetLogger(nameof(CustomerInformationViewModel));
		public const string DefaultDescriptionWatermark = "City; Street; Building no.; room no.";
		/// <summary>
		/// Baseline from the last fetch; while it is null, as before loading or when the agent
		/// returned nothing, HasChanges stays false.
		/// </summary>
		private CustomerInformation _latestInformation;
		private string _descriptionWatermark;
		private string _phone;
		private string _description;
		private string _customer;
		private string _email;
		private string _operatorName;
		/// <summary>
		/// Emits this instance when a non-forced commit finds the form incomplete, so a subscriber
		/// can ask the user to finish it.
		/// </summary>
		ISubject<object> _whenCompletionRequested = new Subject<object>();

		public CustomerInformationViewModel(ITrayIconApiClientFactory clientFactory, IUserChoiceManager choiceManager)
		{
			_clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
			_choiceManager = choiceManager ?? throw new ArgumentNullException(nameof(choiceManager));
			HeaderText = "Customer information";
			DescriptionWatermark = DefaultDescriptionWatermark;

			// Only the five editable fields trigger a check; the 50 ms throttle folds a burst,
			// such as the five assignments made while loading, into one check on the final values.
			WhenPropertyChanged
				.Where(propertyName => propertyName.In(nameof(OperatorName), nameof(Customer), nameof(Phone), nameof(Email), nameof(Description)))
				.Throttle(TimeSpan.FromMilliseconds(50))
				.Subscribe(OnUpdateChangeState);
		}

		private void OnUpdateChangeState(string obj)
		{
			if(_latestInformation == null)
			{
				HasChanges = false;
				return;
			}

			// An empty baseline description is compared as the watermark, matching how loading
			// fills the field, so an untouched watermark does not count as a change.
			HasChanges =
				!string.Equals(OperatorName, _latestInformation.OperatorName) ||
				!string.Equals(Description, !string.IsNullOrEmpty(_latestInformation.Description) ? _latestInformation.Description : DescriptionWatermark) ||
				!string.Equals(Phone, _latestInformation.Phone) ||
				!string.Equals(Customer, _latestInformation.Customer) ||
				!string.Equals(Email, _latestInformation.Email);

			UpdateErrors();
		}

		public override async Task<bool> LoadAsync(bool firstTime)
		{
			// Succeeds only when the agent returned a record; firstTime is not used.
			return await GetValuesFromAgentAsync() != null;
		}

		private async Task<CustomerInformation> GetValuesFromAgentAsync()
		{
			using (var client = await _clientFactory.CreateAsync())
			{
				var information = await client.GetCustomerInformationAsync();
				_latestInformation = information;
				OperatorName = information?.OperatorName;
				Email = information?.Email;
				Customer = information?.Customer;
				Description = !string.IsNullOrEmpty(information?.Description) ? information?.Description : DescriptionWatermark;
				Phone = information?.Phone;
				return information;
			}
		}

		public IObservable<object> WhenCompletionRequested => _whenCompletionRequested;

		public string DescriptionWatermark
		{
			get => _descriptionWatermark;
			set => SetValue(ref _descriptionWatermark, value);
		}

		[ValidationProperty]
		public string Phone
		{
			get => _phone;
			set => SetValue(ref _phone, value);
		}

		[ValidationProperty]
		public string Description
		{
			get => _description;
			set => SetValue(ref _description, value);
		}

		[ValidationProperty]
		public string Customer
		{
			get => _customer;
			set => SetValue(ref _customer, value);
		}

		[ValidationProperty]
		public string Email
		{
			get => _email;
			set => SetValue(ref _email, value);
		}

		[ValidationProperty]
		public string OperatorName
		{
			get => _operatorName;
			set => SetValue(ref _operatorName, value);
		}

		public override int Order => 1;

		public override async Task OnRevertAsync()
		{
			// Re-fetches from the agent, replacing both the baseline and the edited values.
			await GetValuesFromAgentAsync();
		}

		public override async Task<bool> TryCommitChangesAsync(bool force)
		{
			try
			{
				// When forced, an incomplete form is still sent; otherwise the completion request
				// is raised and false is returned without creating a client.
				if (!IsCompleted())
				{
					Log.Debug("Mask is not filled completely yet. Issueing a completion process.");
					if (!force)
					{
						_whenCompletionRequested.OnNext(this);
						return false;
					}
				}

				using (var client = await _clientFactory.CreateAsync())
				{
					// A description equal to the watermark, ignoring case, goes out as empty. The
					// send result is not checked; any exception is logged and yields false.
					await client.SendAsync(new CustomerInformation
					{
						Email = Email,
						Customer = Customer,
						Phone = Phone,
						OperatorName = OperatorName,
						Description = string.Equals(Description, DescriptionWatermark, StringComparison.OrdinalIgnoreCase) ? string.Empty : Description
					});
					return true;
				}
			}
			catch(Exception e)
			{
				Log.Error(e, "An error occured while transmitting customer information.");
				return false;
			}
		}

		private bool IsCompleted()
		{
			if(_choiceManager.SkipCustomerInformationCompletion)
			{
				Log.Debug("User has chosen to skip completion.");
				return true;
			}

			// The form is incomplete only when operator name, phone and email are all blank; any
			// one filled in is enough.
			if (string.IsNullOrWhiteSpace(OperatorName) &&
				string.IsNullOrWhiteSpace(Phone) &&
				string.IsNullOrWhiteSpace(Email))
			{
				Log.Debug("This view is not complete yet. Some values are missing: ");
				return false;
			}

			return true;
		}

		public override int CommitOrder => 1;

		protected override void OnUpdateErrors()
		{
			// Only Email is validated; an empty value gets one error and skips the format check.
			if(string.IsNullOrEmpty(Email))
			{
				AddError(nameof(Email), "E-Mail can not be an empty value.");
				return;
			}

			if (!EmailValidation.Rfc5322.IsMatch(Email))
			{
				AddError(nameof(Email), $"E-Mail \"{Email}\" is not a valid address.");
			}
		}
    }
}
