namespace Calrevel.IO
{
	/// <summary>
	/// Handles a change that FileSystemMonitor reports.
	/// </summary>
	public delegate void FileSystemChangeHandler(object sender, FileSystemMonitorChangeEventArgs e);
}
