namespace Calrevel.IO
{
	/// <summary>
	/// Reports the progress of a transfer: bytes done, bytes in all, and what is being done.
	/// </summary>
	public delegate void FileProgressDelegate(long done, long total, string message);
}
