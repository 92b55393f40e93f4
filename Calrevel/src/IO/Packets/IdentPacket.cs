/*
 * Identifies a module by reading payload word 0 as its type, formatted alongside frame and port
 * IDs.
 */
using System;

namespace Calrevel.IO.Packets
{
    [Serializable]
    public class IdentPacket : Packet, IIdentPacket
    {
        /// <summary>
        /// Casts the raw word to ModuleType without checking its range.
        /// </summary>
        public ModuleType ModType { get { return (ModuleType)this[0]; } }

        public IdentPacket() : base(PacketType.Ident)
        {
        }

        public override string ToString()
        {
            return string.Format("Type = {0}, Frame = {1}, Port = {2}", ModType, FrameID, PortID);
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
