/*
 * Stores packet payload as 16-bit little-endian words after a fixed header in Raw, and sets
 * DataChanged when a write first alters stored bytes. Reads have no side effects. Once DataChanged
 * is true, this code never clears it.
 */
using System;
using Calrevel.Runtime.Serialization;

namespace Calrevel.IO.Packets
{
    [Serializable]
    public class ChangeMonitoringPacket : Packet
    {
        public bool DataChanged { get; set; }

        public ChangeMonitoringPacket(PacketType type)
            : base(type)
        {
 
        }

        [RegularXmlSerializable(false)]
        public override ushort this[int index]
        {
            get
            {
                // Each word index maps to two bytes past the header, low byte first; index 3 reads
                // Raw[HEADERBYTES+6] plus Raw[HEADERBYTES+7] shifted left 8.
                int offset = index * 2 + HEADERBYTES;
                return (ushort)(Raw[offset] + (Raw[offset + 1] << 8));
            }
            set
            {
                // Already flagged, so the write skips the byte comparison.
                if (DataChanged)
                {
                    Raw[index * 2 + HEADERBYTES] = (byte)value;
                    Raw[index * 2 + HEADERBYTES + 1] = (byte)(value >> 8);
                }
                else
                {
                    // Writing a value equal to the stored word leaves DataChanged false.
                    if (Raw[index * 2 + HEADERBYTES] != (byte)value 
                        || Raw[index * 2 + HEADERBYTES + 1] != (byte)(value >> 8))
                    {
                        Raw[index * 2 + HEADERBYTES] = (byte)value;
                        Raw[index * 2 + HEADERBYTES + 1] = (byte)(value >> 8);
                        DataChanged = true;
                    }
                }
            }
        }
    }
}
