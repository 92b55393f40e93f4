namespace Calrevel.IO
{
	/// <summary>
	/// Kind of change reported for a file.
	/// </summary>
	public enum FileSystemChangeType
	{
		Unknown,
		Created,
		Changed,
		Deleted,
		Renamed,
		All
	}
}
