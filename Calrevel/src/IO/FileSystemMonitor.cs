using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Calrevel.Diagnostics;

namespace Calrevel.IO
{
	/// <summary>
	/// Merges bursts of file-system events per path and reports each path once it has been quiet
	/// for at least ChangeUpdateTimeoutInMs. Events are raised on a thread-pool thread.
	/// </summary>
	public class FileSystemMonitor
	{
		private FileSystemWatcher watcher;
		private Timer notificationTimer;

		/// <summary>
		/// A path is reported only after 100 ms with no new events for it. The check runs every 50
		/// ms, so the delay is about 100–150 ms.
		/// </summary>
		public const int ChangeUpdateTimeoutInMs = 100;
		public const int TimerRefreshInterval = 50;

		public bool IsRunning { get; private set; }

		public event FileSystemChangeHandler FileSystemChanged;

		protected void OnFileSystemChanged(FileSystemMonitorChangeEventArgs e)
		{
			if (FileSystemChanged != null)
				FileSystemChanged(this, e);
		}

		// Startup starts watching the defined
		// Directory for file changes.
		public void Startup(string rootPath, bool includeSubdirectories)
		{
			// If it's already running,
			// Unload and then reload it.
			Shutdown();

			// Calling Shutdown first ensures that calling Startup again replaces the old watcher
			// and never doubles the event handlers.
			IsRunning = true;

			watcher = new FileSystemWatcher(rootPath);

			// Listen to the appropriate folder system events.
			watcher.Created += watcher_Created;
			watcher.Changed += watcher_Changed;
			watcher.Deleted += watcher_Deleted;
			watcher.Renamed += watcher_Renamed;

			watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
			watcher.IncludeSubdirectories = includeSubdirectories;
			watcher.EnableRaisingEvents = true;
		}

		// Shutdown stops watching and discards pending changes.
		public void Shutdown()
		{
			IsRunning = false;

			// Destroy the file system watcher if it exists.
			if (watcher != null)
			{
				watcher.EnableRaisingEvents = false;
				watcher.Created -= watcher_Created;
				watcher.Changed -= watcher_Changed;
				watcher.Deleted -= watcher_Deleted;
				watcher.Renamed -= watcher_Renamed;

				watcher.Dispose();
				watcher = null;
			}

			// Destroy the timer, under the lock that the callback and the event handlers take to
			// clear or create it.
			lock (pendingItemsLock)
			{
				if (notificationTimer != null)
				{
					// The timer is stopped before it is disposed. A callback already running can
					// still see IsRunning as false and returns.
					notificationTimer.Change(-1, -1);
					notificationTimer.Dispose();
					notificationTimer = null;
				}
			}

			// Dispose the pending items since
			// No further file system change
			// Notifications will be reported.
			lock (pendingItemsLock)
				pendingItems.Clear();
		}

		/// <summary>
		/// Keyed by full path, so repeated events for one file fold into a single entry.
		/// </summary>
		readonly SortedList<string, FileSystemMonitorItem> pendingItems = new SortedList<string, FileSystemMonitorItem>();
		readonly object pendingItemsLock = new object();

		void watcher_Renamed(object sender, RenamedEventArgs e)
		{
			enqueueChangeOperation(new FileSystemMonitorChangeEventArgs(e));
		}

		void watcher_Deleted(object sender, FileSystemEventArgs e)
		{
			enqueueChangeOperation(new FileSystemMonitorChangeEventArgs(e, WatcherChangeTypes.Deleted));
		}

		void watcher_Changed(object sender, FileSystemEventArgs e)
		{
			enqueueChangeOperation(new FileSystemMonitorChangeEventArgs(e, WatcherChangeTypes.Changed));
		}

		void watcher_Created(object sender, FileSystemEventArgs e)
		{
			enqueueChangeOperation(new FileSystemMonitorChangeEventArgs(e, WatcherChangeTypes.Created));
		}

		void enqueueChangeOperation(FileSystemMonitorChangeEventArgs e)
		{
			// Get the full path of the changed file.
			string fullPath = e.FullPath;

			// If the path has no extension, ignore the change.
			if (string.IsNullOrEmpty(Path.GetExtension(fullPath)))
				return;

			lock (pendingItemsLock)
			{
				// A repeat event only pushes back the quiet period. The first event's change type
				// is kept, so a Created followed by Changed is reported as Created, but a deletion
				// replaces it, since the file is gone.
				if (pendingItems.ContainsKey(fullPath) && e.ChangeType != FileSystemChangeType.Deleted)
					pendingItems[fullPath].LastUpdateTime = DateTime.Now;
				else
					pendingItems[fullPath] = new FileSystemMonitorItem(e);

				// Create a timer now since it's been destroyed by reporting the changes.
				if (notificationTimer == null)
					notificationTimer = new Timer(OnTimerCallback, null, TimerRefreshInterval, TimerRefreshInterval);
			}
		}

		// This runs on a threadpool thread, so the
		// Pending items must be accessed under the lock.
		void OnTimerCallback(object state)
		{
			// Return if not running.
			if (!IsRunning)
				return;

			try
			{
				List<FileSystemMonitorChangeEventArgs> changes = new List<FileSystemMonitorChangeEventArgs>();

				lock (pendingItemsLock)
				{
					// Compose the list of all outstanding changes.
					for (int index = 0; index < pendingItems.Count; )
					{
						// The index moves forward only when nothing was removed, since RemoveAt
						// shifts the later entries down.
						FileSystemMonitorItem item = pendingItems.Values[index];

						// If the items update time has elapsed, report the change.
						if (item.LastUpdateTime.AddMilliseconds(ChangeUpdateTimeoutInMs) < DateTime.Now)
						{
							changes.Add(item.ChangeArgs);
							pendingItems.RemoveAt(index);
						}
						else
							index++;
					}

					// If only timer is running with no further changes to report, destroy the timer.
					if (pendingItems.Count == 0 && notificationTimer != null)
					{
						// The timer is cleared under the lock, so enqueueChangeOperation creates a
						// new one when the next event arrives.
						notificationTimer.Change(-1, -1);
						notificationTimer.Dispose();
						notificationTimer = null;
					}
				}

				// Report the records above to the hosting application.
				foreach (FileSystemMonitorChangeEventArgs change in changes)
					OnFileSystemChanged(change);
			}

			catch (Exception e)
			{
				// The catch stops a subscriber's exception from escaping the timer thread, where
				// it would end the process.
				TraceQueue.Trace(TracingLevel.Warning, "{0} encountered during the File System Monitor timer callback: {1}\r\n\r\nCall Stack:\r\n{2}", e.GetType().Name, e.Message, e.StackTrace);
			}
		}
	}

	public class FileSystemMonitorChangeEventArgs : EventArgs
	{
		public string FullPath { get; set; }
		public string OldFullPath { get; set; }
		public FileSystemChangeType ChangeType { get; set; }

		public FileSystemMonitorChangeEventArgs()
		{ }

		public FileSystemMonitorChangeEventArgs(FileSystemEventArgs e, WatcherChangeTypes changeType) : this(e)
		{
			ChangeType = GetChangeType(changeType);
		}

		public FileSystemMonitorChangeEventArgs(FileSystemEventArgs e)
		{
			FullPath = e.FullPath;
			ChangeType = GetChangeType(e.ChangeType);
		}

		/// <summary>
		/// Unlike the constructor that takes a change type, this one copies OldFullPath for a
		/// rename.
		/// </summary>
		public FileSystemMonitorChangeEventArgs(RenamedEventArgs e)
		{
			FullPath = e.FullPath;
			ChangeType = GetChangeType(e.ChangeType);
			OldFullPath = e.OldFullPath;
		}

		public static FileSystemChangeType GetChangeType(WatcherChangeTypes changeType)
		{
			switch (changeType)
			{
				case WatcherChangeTypes.Changed:
					return FileSystemChangeType.Changed;
				case WatcherChangeTypes.Created:
					return FileSystemChangeType.Created;
				case WatcherChangeTypes.Deleted:
					return FileSystemChangeType.Deleted;
				case WatcherChangeTypes.Renamed:
					return FileSystemChangeType.Renamed;
				case WatcherChangeTypes.All:
					return FileSystemChangeType.All;
				default:
					return FileSystemChangeType.Unknown;
			}
		}

	}

	class FileSystemMonitorItem
	{
		public string FullPath { get; private set; }
		public FileSystemMonitorChangeEventArgs ChangeArgs { get; private set; }
		public DateTime LastUpdateTime { get; set; }

		public FileSystemMonitorItem(FileSystemMonitorChangeEventArgs e)
		{
			FullPath = e.FullPath;
			ChangeArgs = e;
			LastUpdateTime = DateTime.Now;
		}
	}
}
