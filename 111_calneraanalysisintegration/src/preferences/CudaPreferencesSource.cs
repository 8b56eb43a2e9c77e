/*
 * Stores the chosen CUDA device id as a string and the CUDA switch as a boolean. The model is
 * built with a CudaSupport logger and handed to the base class, which loads and immediately saves
 * both values.
 */
using System;
using calnera.analysis.preferences;
using calnera.browser.preferences;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.integration.preferences
{
	/// <summary>
	/// Keeps the CUDA device choice and on/off switch in the "calnera.analysis.ML" node.
	/// </summary>
	internal class CudaPreferencesSource : PreferencesSource<CudaPreferences>
	{
		private const string PREF_ID = "calnera.analysis.ML";

		private const string PREF_CUDA_DEVICE_UUID = @"CudaDeviceUuid";
		private const string PREF_CUDA_ENABLED = @"EnableCUDA";

		public CudaPreferencesSource() : base(calnera.Browser.PreferencesService.getPreferencesRootNode(PREF_ID), new CudaPreferences(LogManager.GetLogger(typeof(calnera.cudaManagement.CudaSupport))))
		{
		}

		#region PreferencesSource

		protected override void Load()
		{
			m_value.CudaDeviceUuid = CudaDeviceUuid;
			m_value.CudaEnabled = CudaEnabled;
		}

		protected override void Save()
		{
			CudaDeviceUuid = m_value.CudaDeviceUuid;
			CudaEnabled = m_value.CudaEnabled;
		}
		#endregion

		#region properties

		private Guid? CudaDeviceUuid
		{
			get
			{
				// A missing, empty or unparsable stored string reads as null, the same as no
				// device having been chosen.
				string value = m_preferenceNode.getString(PREF_CUDA_DEVICE_UUID, null);

				if (!String.IsNullOrEmpty(value))
				{
					if (Guid.TryParse(value, out Guid result))
					{
						return result;
					}
				}
				return null;
			}
			set
			{
				if (value.HasValue)
				{
					m_preferenceNode.setString(PREF_CUDA_DEVICE_UUID, value.Value.ToString());
				}
				else
				{
					m_preferenceNode.setString(PREF_CUDA_DEVICE_UUID, null);
				}
			}
		}

		private bool CudaEnabled
		{
			get
			{
				// The default comes from running CudaSupport.Verify on every read, even when the
				// key is set, and only an Ok result defaults to enabled. Because of the
				// load-then-save at construction, that result is written to the node on first use.
				var enabled = calnera.cudaManagement.CudaSupport.Verify(LogManager.GetLogger(typeof(calnera.cudaManagement.CudaSupport))) == calnera.cudaManagement.CudaSupport.VerificationResult.Ok;
				return m_preferenceNode.getBoolean(PREF_CUDA_ENABLED, enabled);
			}
			set => m_preferenceNode.setBoolean(PREF_CUDA_ENABLED, value);
		}
		#endregion
	}
}
