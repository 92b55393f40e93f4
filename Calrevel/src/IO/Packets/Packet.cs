/*
 * Wraps a 512-byte buffer as a packet: bytes 0 to 7 are header fields read and written directly
 * through the properties, and the bytes after the header are addressed as little-endian 16-bit
 * data words. Virtual HEADERBYTES, DataBytes and DataWords let subclasses move where words start
 * and how many are dumped.
 */
using System;
using System.Text;

using Calrevel.Runtime.Serialization;

namespace Calrevel.IO.Packets
{
	[Serializable]
	public class Packet
	{
		public const int HeaderByteCount = 8;

		// This is the raw binary data in the packet.
		[RegularXmlSerializable(false)]
		public byte[] Raw = new byte[512];

		#region Properties

		// Current packets have these properties in their 0-7 data.

		[RegularXmlSerializable(false)]
		public byte FrameID { get { return Raw[0]; } set { Raw[0] = value; } }

		[RegularXmlSerializable(false)]
		public byte PortID { get { return Raw[1]; } set { Raw[1] = value; } }

		[RegularXmlSerializable(false)]
		public PacketType Type { get { return (PacketType)Raw[2]; } set { Raw[2] = (byte)value; } }

		[RegularXmlSerializable(false)]
		public byte RawType { get { return Raw[2]; } set { Raw[2] = value; } }

		/// <summary>
		/// Any byte other than 1 reads back as false; the setter stores only 0 or 1.
		/// </summary>
		[RegularXmlSerializable(false)]
		public bool Write { get { return Raw[3] == 1; } set { Raw[3] = (byte)(value ? 1 : 0); } }

		[RegularXmlSerializable(false)]
		public byte Size { get { return Raw[4]; } set { Raw[4] = value; } }

		[RegularXmlSerializable(false)]
		public byte Value1 { get { return Raw[5]; } set { Raw[5] = value; } }

		[RegularXmlSerializable(false)]
		public byte Key0 { get { return Raw[6]; } set { Raw[6] = value; } }

		[RegularXmlSerializable(false)]
		public byte Key1 { get { return Raw[7]; } set { Raw[7] = value; } }

		// These are protocol version settings.
		public virtual int HEADERBYTES
		{
			get
			{
				return HeaderByteCount;
			}
		}

		public virtual int DataBytes
		{
			get
			{
				// 512 bytes minus the 8-byte header.
				return 502;
			}
		}

		public virtual int DataWords
		{
			get
			{
				// Half of DataBytes, since each word takes two bytes.
				return 251;
			}
		}

		// Data references.
		[RegularXmlSerializable(false)]
		public virtual ushort this[int index]
		{
			get
			{
				// Word n is stored low byte first at 2n + HEADERBYTES; with the default header,
				// word 3 is Raw[14] | Raw[15] << 8, and an index past the buffer throws from the
				// array access.
				return (ushort)(Raw[index * 2 + HEADERBYTES] |
								(Raw[index * 2 + HEADERBYTES + 1] << 8));
			}

			set
			{
				Raw[index * 2 + HEADERBYTES] = (byte)(value & 0xFF);
				Raw[index * 2 + HEADERBYTES + 1] = (byte)(value >> 8);
			}
		}

		#endregion Properties

		#region Constructors

		public Packet(PacketType type)
		{
			// Only the type byte is set, so every other byte starts at zero.
			Type = type;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Writes all 512 bytes, header included, as two-digit uppercase hex, one per line.
		/// </summary>
		public string WriteRawBytesToHexString()
		{
			StringBuilder result = new StringBuilder();

			foreach (byte b in Raw)
				result.AppendFormat("{0:X2}\r\n", b);

			return result.ToString();
		}

		public string WriteDataWordsToDecimalString()
		{
			StringBuilder result = new StringBuilder();

			for (int i = 0; i < DataWords; i++)
				result.AppendFormat("{0:D3}: {1}\r\n", i, this[i]);

			return result.ToString();
		}

		#endregion Internal Methods

		public virtual bool ShouldSleepWhileAcquiringPacketLock()
		{
			return true;
		}
	}
}
