namespace Calrevel.IO.Packets
{
    /// <summary>
    /// Type of the module that sent an ident packet, carried in its data word 0.
    /// </summary>
    public enum ModuleType
    {
        Unknown
    }
}
