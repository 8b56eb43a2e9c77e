using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using calnera.ImageAbstraction;

namespace calnera.browser.GalraTra.Util;

/// <summary>
/// Provides extension methods for <see cref="HttpClient"/>.
/// </summary>
public static class HttpClientExtensions
{
	/// <summary>
	/// Download a <see cref="HttpClient"/>'s contents.
	/// </summary>
	/// <param name="httpClient">The <see cref="HttpClient"/> executing the request.</param>
	/// <param name="requestUri">The URI the request is sent to.</param>
	/// <param name="destination">The destination.</param>
	/// <param name="monitor">
	/// An <see cref="IProgressMonitor"/> for progress and cancellation support.
	/// </param>
	/// <param name="taskName">An optional task name for the monitor.</param>
	/// <returns>
	/// True if the download succeeded, null if it was canceled.
	/// </returns>
	public static bool? Download(this HttpClient httpClient, string requestUri,
	                             string destination, IProgressMonitor monitor, string? taskName = null)
	{
		// Blocks the caller until the download finishes; the task's exceptions surface wrapped in
		// an AggregateException.
		return Task.Run(() => DownloadAsync(httpClient, requestUri, destination, monitor, taskName)).Result;
	}

	/// <summary>
	/// Asynchronously download a <see cref="HttpClient"/>'s contents.
	/// </summary>
	/// <param name="httpClient">The <see cref="HttpClient"/> executing the request.</param>
	/// <param name="requestUri">The URI the request is sent to.</param>
	/// <param name="destination">The destination.</param>
	/// <param name="monitor">
	/// An <see cref="IProgressMonitor"/> for progress and cancellation support.
	/// </param>
	/// <param name="taskName">An optional task name for the monitor.</param>
	/// <returns>
	/// True if the download succeeded, null if it was canceled.
	/// </returns>
	public static async Task<bool?> DownloadAsync(this HttpClient httpClient, string requestUri,
	                                              string destination, IProgressMonitor monitor,
	                                              string? taskName = null)
	{
		// Progress is reported chunk by chunk, so a finite client timeout would abort large
		// downloads midway. This changes the passed client for every later request too.
		if (httpClient.Timeout != Timeout.InfiniteTimeSpan)
		{
			try
			{
				httpClient.Timeout = Timeout.InfiniteTimeSpan;
			}
			catch (InvalidOperationException)
			{
				// A client that has already sent a request keeps its timeout.
			}
		}

		// ResponseHeadersRead returns once headers arrive, so the body is streamed to disk rather
		// than buffered in memory.
		using var response = await httpClient.GetAsync(requestUri,
		                                               HttpCompletionOption.ResponseHeadersRead,
		                                               ((ICancelMonitor)monitor).Token);
		response.EnsureSuccessStatusCode();

		var length = response.Content.Headers.ContentLength;

		// Only begins a task when the monitor has none yet, so a caller can run several downloads
		// under one task it began itself. Without a Content-Length the total is 1, so progress
		// runs past it.
		if (monitor.TotalWork == 0)
			monitor.BeginTask(taskName ?? $"Downloading {requestUri}", length ?? 1);

		using var contentStream = await response.Content.ReadAsStreamAsync(((ICancelMonitor)monitor).Token);
		// A 64 MiB buffer is allocated per call and also used as the file stream's buffer size.
		var             buffer        = new byte[64 * 1024 * 1024];
		using var fileStream = new FileStream(destination, FileMode.Create, FileAccess.Write,
		                                            FileShare.None, buffer.Length, true);
		int bytesRead;

		// Cancellation is also checked between chunks, so a monitor canceled without its token
		// firing still stops the loop; the partial file stays on disk.
		while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, ((ICancelMonitor)monitor).Token)) >
		       0 && !((ICancelMonitor)monitor).IsCanceled)
		{
			await fileStream.WriteAsync(buffer, 0, bytesRead, ((ICancelMonitor)monitor).Token);
			monitor.Worked(bytesRead);
		}

		// A download canceled after the last chunk still reports null.
		return !((ICancelMonitor)monitor).IsCanceled ? true : null;
	}
}
