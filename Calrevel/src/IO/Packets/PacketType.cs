namespace Calrevel.IO.Packets
{
    /// <summary>
    /// Packet type, stored in header byte 2.
    /// </summary>
    public enum PacketType
    {
        Ident
    }
}
