using calnera.analysis.classifier;
using calnera.analysis.classifier.operation.scikit;
using calnera.ImageAbstraction;
using System.Drawing;

namespace calnera.browser.MachineLearningPalette.model.preview
{
	internal class MLProbabilityPreviewOperation : AbstractPreviewOperation
	{
		/// <summary>
		/// Creates MLImage
		/// </summary>
		/// <param name="request"></param>
		/// <param name="monitor"></param>
		/// <returns></returns>
		public override Image GetPreview(PreviewRequest request, IMLComputationDevices computationDevices, IProgressMonitor monitor)
		{
			// Without a trained classifier or a feature preview, this returns a blank bitmap the
			// size of the region instead of null.
			if (request.Classifier == null || m_featureBasedPreview == null || !request.Classifier.IsTrained)
			{
				return new Bitmap(request.Region.Width, request.Region.Height);
			}

			int classIndex = request.ProbabilityClassIndex;
			int smoothing = (int)request.Smoothing;

			PreviewDetails previewDetails = RequestConverter.ConvertToPreviewDetails(request);
			
			Bitmap image = null;
			try
			{
				image = m_featureBasedPreview.GetProbabilityMap(previewDetails, computationDevices, monitor);
			}
			catch (ScopeGoneException)
			{
				// Since the ML preview might take a while - we check if the scope
				// is gone - and ignore those cases.
				return null;
			}
			catch
			{
				// Don't wrap this, because it will show a message box
				// for the user. We currently only want to log the exception.
				throw;
			}

			return image;
		}
	}
}
