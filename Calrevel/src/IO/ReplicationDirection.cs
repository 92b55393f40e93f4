namespace Calrevel.IO
{
	/// <summary>
	/// Direction in which QFTClient.SyncFolder replicates files.
	/// </summary>
	public enum ReplicationDirection
	{
		ClientToServer,
		ServerToClient,
		Both
	}
}
