namespace Calrevel.IO.Packets
{
    /// <summary>
    /// An ident packet: the packet a module sends to say what it is.
    /// </summary>
    public interface IIdentPacket
    {
        ModuleType ModType { get; }
    }
}
