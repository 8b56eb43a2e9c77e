/*
 * Wraps one hub server profile. It builds the embedded web page addresses and REST routes from the
 * profile's base addresses, logs in to obtain an access token, and creates named download and
 * upload jobs. Login stores the resulting Configuration and RefreshToken, which the jobs it
 * creates can read back through this connector. CheckConnectionState first validates the
 * addresses, then checks that credentials exist, and only then attempts a login. Most members
 * assume Preferences is a VisiomHubPreferences.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using calnera.browser.preferences;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using ElnoNo.Api;
using ElnoNo.Client;
using ElnoNo.Model;
using Job = calnera.browser.jobs.Job;

namespace calnera.browser.galratra;
public class GalraTraConnector : IGalraTraConnector
{
	private static readonly ILogger Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	public GalraTraConnector()
		: this(new VisiomHubPreferences())
	{
	}

	public GalraTraConnector(IPreferencesNode node)
		: this(new VisiomHubPreferences(node))
	{
	}

	public GalraTraConnector(VisiomHubPreferences preferences)
	{
		Preferences = preferences;
	}

	public IGalraTraRepositoryPreferences Preferences { get; set; }

	public string ImageDownloadDialogAddress
	{
		get => new Uri(new Uri(WebViewPreferences.BaseAddress), $"#/datasets?embedded&fileFormat=sis&fileFormat=CZI").ToString();
	}

	public string ImageUploadDialogAddress
	{
		get => new Uri(new Uri(WebViewPreferences.BaseAddress), $"#/datasets/upload?embedded").ToString();
	}

	public string ImageUploadRoute
	{
		get => new Uri(new Uri((Preferences as VisiomHubPreferences)!.ApiBaseAddress), $"datasets/upload").ToString();
	}

	public string PipelineDownloadDialogAddress
	{
		get => new Uri(new Uri(WebViewPreferences.BaseAddress), $"#/pipelines?embedded").ToString();
	}

	public string PipelineUploadDialogAddress
	{
		get => new Uri(new Uri(WebViewPreferences.BaseAddress), $"#/pipelines/upload?embedded").ToString();
	}

	public string PipelineDownloadRoute
	{
		get => throw new NotSupportedException();
	}

	public string PipelineUploadRoute
	{
		get => new Uri(new Uri((Preferences as VisiomHubPreferences)!.ApiBaseAddress), $"pipelines").ToString();
	}

	public string AnalysisDownloadDialogAddress
	{
		get => new Uri(new Uri(WebViewPreferences.BaseAddress), $"#/pipelinejobs?embedded&status=finished").ToString();
	}

	public string RefreshToken { get; private set; }

	public Configuration Configuration { get; private set; }

	/// <summary>
	/// Returns null when Preferences is any other implementation, and every address property built
	/// on it then throws.
	/// </summary>
	public VisiomHubPreferences WebViewPreferences
	{
		get => Preferences as VisiomHubPreferences;
	}

	public void Persist()
	{
		Preferences.Persist();
	}

	public void Invalidate()
	{
		Preferences.Invalidate();
	}
 
	public string GetDownloadDialogAddress(AssetType type)
	{
		// Analysis and Objects share the finished pipeline jobs page; any other asset type gets an
		// empty string rather than an exception.
		return type switch
		{
			AssetType.Image    => ImageDownloadDialogAddress,
			AssetType.Pipeline => PipelineDownloadDialogAddress,
			AssetType.Analysis or AssetType.Objects => AnalysisDownloadDialogAddress,
			_                  => string.Empty
		};
	}

	public string GetUploadDialogAddress(AssetType type)
	{
		return type switch
		{
			AssetType.Image    => ImageUploadDialogAddress,
			AssetType.Pipeline => PipelineUploadDialogAddress,
			_                  => string.Empty
		};
	}

	public DownloadJob GetImageDownloadJob(ImageDownloadInfo info)
	{
		// The list keeps a fixed order: the image itself, then a persistence-file entry when
		// metadata is present, then an objects entry only when objects were requested and the
		// asset has them.
		var list = new List<GalraTraDownloadInfo>(1){info};
		if (info.AssetInfo?.MetaData is not null)
		{
			var persistenceInfo = new GalraTraDownloadInfo
			{
				AssetInfo = info.AssetInfo.MetaData,
				AssetType = AssetType.PersistenceFile
			};
			list.Add(persistenceInfo);
		}
		if (info.DownloadObjectsRequested)
		{
			if (info.AssetInfo?.Objects is not null)
			{
				var downloadInfo = new ObjectsDownloadInfo(info.AssetInfo.Objects, info);
				list.Add(downloadInfo);
			}
		}
		var job = new GalraTraDownloadJob(this, list)
			{Name = "Image Download"};
		return job;
	}

	public UploadJob GetImageUploadJob(GalraTraUploadInfo info)
	{
		var job = new GalraTraUploadJob(this, info) { Name = "Image Upload" };
		return job;
	}

	public DownloadJob GetPipelineDownloadJob(PipelineDownloadInfo info)
	{
		var job = new GalraTraDownloadJob(this, new List<GalraTraDownloadInfo>{info}) {Name = "Pipeline Download"};
		return job;
	}

	public UploadJob GetPipelineUploadJob(GalraTraUploadInfo info)
	{
		var job = new GalraTraUploadJob(this, info) {Name = "Pipeline Upload"};
		return job;
	}

	public DownloadJob GetObjectsDownloadJob(ObjectsDownloadInfo info)
	{
		var job = new GalraTraDownloadJob(this, new List<GalraTraDownloadInfo>{info}){Name = "Objects Download"};
		return job;
	}

	public DownloadJob GetDownloadJob(List<GalraTraDownloadInfo> infoList)
	{
		var job = new GalraTraDownloadJob(this, infoList) {Name = "File Download"};
		return job;
	}

	public int Login()
	{
		// Uses the stored profile values, so the credentials must have been loaded or entered
		// before this is called.
		return Login(WebViewPreferences.ApiBaseAddress, WebViewPreferences.Username, WebViewPreferences.Password);
	}

	public int Login(string apiBaseAddress, string username, string password, bool checkOnly = false)
	{
		// Stays 404 when an exception is thrown before any response arrives, so callers see a
		// failure code instead of an exception.
		var status = (int)HttpStatusCode.NotFound;
		try
		{
			var api = new UserControllerApi(apiBaseAddress);
			var rsp = api.UserControllerLoginWithHttpInfo(new InlineObject(username, password));
			// With checkOnly set, the credentials are only tested: Configuration and RefreshToken
			// keep whatever values they had before.
			if (!checkOnly)
			{
				if (rsp.StatusCode == HttpStatusCode.OK)
				{
					// The access token from a successful login goes into a fresh client
					// Configuration that replaces the previous one.
					var config = new Configuration
					{
						BasePath    = WebViewPreferences.ApiBaseAddress,
						AccessToken = rsp.Data.AccessToken,
					};
					RefreshToken = rsp.Data.RefreshToken;
					Configuration = config;
				}
				else
				{
					Configuration = null;
				}
			}
			status = (int)rsp.StatusCode;
		}
		catch (Exception ex)
		{
			Logger.Error(ex.Message);
			// A failed login clears the configuration unless only the credentials are checked.
			if (!checkOnly)
				Configuration = null;
		}

		return status;
	}

	public bool HasValidConfiguration()
	{
		var validBaseAddress = Uri.TryCreate(WebViewPreferences.BaseAddress, UriKind.Absolute, out var baseAddress) 
		                    && (baseAddress.Scheme==Uri.UriSchemeHttp || baseAddress.Scheme==Uri.UriSchemeHttps);
		var validApiBaseAddress = Uri.TryCreate(WebViewPreferences.ApiBaseAddress, UriKind.Absolute, out var apiBaseAddress) 
		                       && (apiBaseAddress.Scheme==Uri.UriSchemeHttp || apiBaseAddress.Scheme==Uri.UriSchemeHttps);
		return validBaseAddress && validApiBaseAddress;
	}

	public ConnectorState CheckConnectionState(CancellationToken token = default)
	{
		// The checks run from cheapest to most costly, so no network call is made while addresses
		// or credentials are missing.
		if (!HasValidConfiguration())
			return ConnectorState.ConfigurationRequired;
		if (string.IsNullOrEmpty(WebViewPreferences.Username) || string.IsNullOrEmpty(WebViewPreferences.Password))
			return ConnectorState.CredentialsRequired;
		// A rejected or failed login is reported as ConfigurationRequired, not
		// CredentialsRequired.
		return Login() == (int)HttpStatusCode.OK ? ConnectorState.Ok : ConnectorState.ConfigurationRequired;
	}

	private ApiException TryGetApiException(Exception e)
	{
		if (e is AggregateException aggregateException)
			return TryGetApiException(aggregateException.InnerException);
		if (e is ApiException apiException)
			return apiException;
		return null;
	}
}
