/*
 * Deletes every file matching *.tmp directly inside the current user's temp folder, removing them
 * in parallel and tracing each failed deletion as a warning rather than throwing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Calrevel.Diagnostics;

namespace Calrevel.IO
{
	public static class DiskHelper
	{
		/// <summary>
		/// Returns before any file is deleted, and callers get no signal when the cleanup finishes.
		/// </summary>
		public static void ClearWindowsTempFilesAsync()
		{
			ThreadPool.QueueUserWorkItem((state) =>
				{
					ClearWindowsTempFiles();
				});
		}

		public static void ClearWindowsTempFiles()
		{
			string[] files = Directory.GetFiles(Path.GetTempPath(), "*.tmp");
			Parallel.ForEach(files, (file) =>
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception e)
					{
						TraceQueue.Trace("Unable to remove temporary file: " + e.Message, TracingLevel.Warning);
					}
				});
		}
	}
}
