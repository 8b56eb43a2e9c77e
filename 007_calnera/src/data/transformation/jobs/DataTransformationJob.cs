/*
 * Runs one data transformation as a job on a document, locking the transformation's source
 * document too when it is a different one, and maps the outcome to a job result.
 */
using System;
using Microsoft.Extensions.Logging;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.data.transformation.util;
using calnera.data.transformation.geometry;
using calnera.data.transformation.general;
using projection;

namespace calnera.data.transformation.jobs
{
	class DataTransformationJob : DocumentJob
	{
		private DataTransformation m_transformation;
		
		public DataTransformationJob(Document document, DataTransformation transformation)
			: base(document)
		{
			Name = "Data Transformation: " + transformation.Description;
			m_transformation = transformation;

			// No extra lock is taken when no source document is set or it is the job's own
			// document.
			if (m_transformation.SourceDocument != null && m_transformation.SourceDocument != document)
				AcquireDocumentLock(m_transformation.SourceDocument, false);
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			try
			{
				m_transformation.run(monitor);
			}
			catch(Exception e)
			{
				LogManager.GetLogger(typeof(DataTransformationJob)).Error("Could not execute data transformation.", e);
				return JobResult.Failed;
			}

			// Cancellation is checked only after run returns normally; an exception reports Failed
			// even if the job was also canceled.
			if (monitor.IsCanceled)
				return JobResult.Canceled;

			return JobResult.Sucessful;
		}
	}
}
