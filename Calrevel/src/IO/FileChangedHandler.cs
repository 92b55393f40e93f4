namespace Calrevel.IO
{
	/// <summary>
	/// Handles a change in the folder that QFTServer watches.
	/// </summary>
	public delegate void FileChangedHandler(object sender, FileChangedArgs args);
}
