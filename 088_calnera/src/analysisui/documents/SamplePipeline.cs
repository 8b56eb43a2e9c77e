/*
 * Finds the sample pipeline files under the startup directory's samples/pipelines folder and keeps
 * those that load without errors. Each sample takes its name from the file name and its
 * description and URL from the file's root element. TryGetPipelineConent reads a sample's text for
 * adding to a document, substituting the model placeholder with a path under the startup
 * directory.
 */
using System;
using System.IO;
using System.Linq;
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysisui.documents
{
	/// <summary>
	/// Holds data about a pipeline contained in the sample directory.
	/// </summary>
	internal class SamplePipeline
	{		
		public const int MaxSamplePipelines = 99;
		public const string DeepD3ModelPlaceholder = "$deepd3.onnx$";
		/// <summary>
		/// Each backslash in the path is doubled, so C:\app becomes C:\\app before it is
		/// substituted into the pipeline text.
		/// </summary>
		public static string DeepD3ModelPath => Path.Combine(Browser.LocationService.StartupPath, "samples", "spineFinder", "DeepD3.onnx").Replace("\\", "\\\\");
		private SamplePipeline(string filename)
		{
			FileName = filename;
			Name = Path.GetFileNameWithoutExtension(filename);
			PipelineDescriptor.XmlInfo xmlInfo = PipelineDescriptor.LoadSamplePipelineInfo(filename);
			Description = xmlInfo?.Description;
			URL = xmlInfo?.URL;
		}

		public string FileName { get; }

		public string Name { get; }

		public string Description { get; }
		public string URL { get; }

		public static SamplePipeline[] FindAll()
		{
			// Get the XML pipelines from the sample directory
			try
			{
				string[] pipelineExtensions = [".xml", ".pipeline"];
				// Extensions match case-insensitively, at most 99 valid files are taken, and any
				// failure while enumerating returns an empty array.
				var samples = Directory.EnumerateFiles(Path.Combine(Browser.LocationService.StartupPath, "samples", "pipelines"))
							 .Where(file => pipelineExtensions.Any(file.ToLower().EndsWith))
							 .Where(file => IsValidPipeline(file))
							 .Take(MaxSamplePipelines)
							 .Select(filename => new SamplePipeline(filename));

				return samples.ToArray();
			}
			catch (Exception)
			{
				// Ignore
			}

			return new SamplePipeline[0];
		}

		private static bool IsValidPipeline(string pipelineFile)
		{
			var errorHandler = new SimpleErrorHandler();
			// Zip-format pipelines are checked first; anything else is loaded as XML into a
			// throwaway Pipeline and counts as valid only if no error is reported, while warnings
			// are ignored.
			if (PipelineZip.IsValid(pipelineFile, errorHandler))
				return true;

			// Load the given pipeline as XML and finally handle errors in SimpleErrorHandler:
			var xmlHelper = new PipelineXml();
			var pipeline = new Pipeline(global::calnera.analysis.AnalysisCore.Site.ErrorHandler);
			xmlHelper.LoadFile(pipeline, pipelineFile, errorHandler);

			return !errorHandler.HasErrors;
		}

		public string TryGetPipelineConent()
		{
			try
			{
				string content = File.ReadAllText(this.FileName);
				// A read failure returns null, and AddFromSample then adds nothing.
				if (content.Contains(DeepD3ModelPlaceholder))
					return content.Replace(DeepD3ModelPlaceholder, DeepD3ModelPath);
				return content;
			}
			catch
			{
				// Ignore
			}
			return null;
		}

		private class SimpleErrorHandler : IErrorHandler
		{
			public bool HasErrors { get; private set; }

			public ErrorSolution HandleError(ErrorDescription error)
			{
				HasErrors = true;
				return null;
			}

			public void HandleWarning(string warning)
			{
			}
		}
	}
}
