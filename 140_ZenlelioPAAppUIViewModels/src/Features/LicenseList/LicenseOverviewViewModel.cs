using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Helpers;
using Zenlelio.PA.App.UI.ViewModels.Shared;

namespace Zenlelio.PA.App.UI.ViewModels.Features.LicenseList;

public class LicenseOverviewViewModel : ContentViewModel
{
    private static readonly ILogger Log = LogManager.GetLogger(nameof(LicenseOverviewViewModel));

    public LicenseOverviewViewModel()
    {
        ApplicationName = "Predictive Service Agent";
        // The year range runs from 2002 to the current year of the local clock, so the upper bound
        // moves each year.
        Copyright = string.Format(
            "Copyright © Carl Zenlelio, {0}-{1}. All rights reserved.",
            2002,
            DateTime.Now.Year);
        // The version is taken from the assembly that holds ViewModelBase.
        AgentVersion = AssemblyHelper.GetVersion(typeof(ViewModelBase).Assembly);
    }

    private List<LicenseModel> _licenses;

    public List<LicenseModel> Licenses
    {
        get => _licenses;
        set => SetValue(ref _licenses, value);
    }

    private string _applicationName;

    public string ApplicationName
    {
        get => _applicationName;
        set => SetValue(ref _applicationName, value);
    }

    private string _copyright;

    public string Copyright
    {
        get => _copyright;
        set => SetValue(ref _copyright, value);
    }

    private string _agentVersion;

    public string AgentVersion
    {
        get => _agentVersion;
        set => SetValue(ref _agentVersion, value);
    }

    /// <inheritdoc />
    public override Task<bool> LoadAsync(bool firstTime)
    {
        try
        {
            // Later loads keep the list already read and still report success.
            if (!firstTime)
            {
                return Task.FromResult(true);
            }

            LicenseModelProvider provider = new();
            LicenseModel[] licenses = provider.GetAll().ToArray();
            Licenses = new List<LicenseModel>(licenses);
            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            // A failure while reading the resource or parsing the CSV is logged and reported as
            // false, and Licenses keeps its earlier value.
            Log.Error(ex, "Failed to load licenses");
            return Task.FromResult(false);
        }
    }

    /// <inheritdoc />
    protected override void OnUpdateErrors()
    {
    }
}
