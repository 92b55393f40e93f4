/*
 * Writes values into a caller-supplied byte array and reads them back, using an index passed by
 * ref as a shared cursor. Each Write advances startIndex by exactly the bytes it wrote, and the
 * matching Read advances it by the same count. Values must therefore be read in the same order and
 * with the same types as they were written. Numbers pass through Write and Read, which fix the
 * byte order; Guids and colours are copied directly; strings and byte arrays go through the
 * length-prefixed WriteBytes and ReadBytes pair. The caller must size the destination array,
 * because nothing here grows it.
 */
using System;
using System.Text;

namespace Calrevel.IO
{
	/// <summary>
	/// Writes values into a byte array at startIndex and reads them back, moving startIndex past
	/// each value. Fixed-size values are little-endian; strings and byte arrays carry an int length
	/// prefix, -1 for null.
	/// </summary>
	public static class SerializationHelper
	{
		/// <summary>
		/// Copies the bytes in as they are and moves startIndex past them.
		/// </summary>
		private static void CopyIn(byte[] destination, ref int startIndex, byte[] bytes)
		{
			// Array.Copy throws if the destination has fewer than bytes.Length bytes left, and
			// startIndex is only advanced after the copy succeeds.
			Array.Copy(bytes, 0, destination, startIndex, bytes.Length);
			startIndex += bytes.Length;
		}

		/// <summary>
		/// Copies length bytes out as they are and moves startIndex past them.
		/// </summary>
		private static byte[] CopyOut(byte[] source, ref int startIndex, int length)
		{
			byte[] bytes = new byte[length];
			Array.Copy(source, startIndex, bytes, 0, length);
			startIndex += length;
			return bytes;
		}

		private static void Write(byte[] destination, ref int startIndex, byte[] bytes)
		{
			// BitConverter returns bytes in machine order, so a big-endian host reverses them to
			// little-endian. The array is a fresh one from GetBytes, so reversing it in place
			// changes nothing the caller holds.
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			CopyIn(destination, ref startIndex, bytes);
		}

		private static byte[] Read(byte[] source, ref int startIndex, int length)
		{
			byte[] bytes = CopyOut(source, ref startIndex, length);
			// This undoes the reversal from Write, so that BitConverter, which reads in machine
			// order, sees the bytes it expects.
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			return bytes;
		}

		public static void WriteGuid(byte[] destination, ref int startIndex, Guid value)
		{
			// The 16 bytes from ToByteArray are stored as they are, without the endian step, and
			// ReadGuid passes the same 16 bytes to the Guid(byte[]) constructor, which is the
			// inverse.
			CopyIn(destination, ref startIndex, value.ToByteArray());
		}

		public static Guid ReadGuid(byte[] source, ref int startIndex)
		{
			return new Guid(CopyOut(source, ref startIndex, 16));
		}

		public static void WriteDouble(byte[] destination, ref int startIndex, double value)
		{
			Write(destination, ref startIndex, BitConverter.GetBytes(value));
		}

		public static double ReadDouble(byte[] source, ref int startIndex)
		{
			return BitConverter.ToDouble(Read(source, ref startIndex, 8), 0);
		}

		public static void WriteFloat(byte[] destination, ref int startIndex, float value)
		{
			Write(destination, ref startIndex, BitConverter.GetBytes(value));
		}

		public static float ReadFloat(byte[] source, ref int startIndex)
		{
			return BitConverter.ToSingle(Read(source, ref startIndex, 4), 0);
		}

		public static void WriteInt(byte[] destination, ref int startIndex, int value)
		{
			Write(destination, ref startIndex, BitConverter.GetBytes(value));
		}

		public static int ReadInt(byte[] source, ref int startIndex)
		{
			return BitConverter.ToInt32(Read(source, ref startIndex, 4), 0);
		}

		public static void WriteUShort(byte[] destination, ref int startIndex, ushort value)
		{
			Write(destination, ref startIndex, BitConverter.GetBytes(value));
		}

		public static ushort ReadUShort(byte[] source, ref int startIndex)
		{
			return BitConverter.ToUInt16(Read(source, ref startIndex, 2), 0);
		}

		public static void WritePoint(byte[] destination, ref int startIndex, System.Windows.Point value)
		{
			// A System.Windows.Point takes 16 bytes, X first and then Y.
			WriteDouble(destination, ref startIndex, value.X);
			WriteDouble(destination, ref startIndex, value.Y);
		}

		public static System.Windows.Point ReadPoint(byte[] source, ref int startIndex)
		{
			// X is read into a local before Y so that the read order matches the write order.
			double x = ReadDouble(source, ref startIndex);
			return new System.Windows.Point(x, ReadDouble(source, ref startIndex));
		}

		public static void WritePoint(byte[] destination, ref int startIndex, System.Drawing.Point value)
		{
			WriteInt(destination, ref startIndex, value.X);
			WriteInt(destination, ref startIndex, value.Y);
		}

		/// <summary>
		/// This has a different name from ReadPoint because C# cannot overload on return type
		/// alone. It reads the 8-byte int form written by the System.Drawing overload of
		/// WritePoint.
		/// </summary>
		public static System.Drawing.Point ReadPoint2(byte[] source, ref int startIndex)
		{
			int x = ReadInt(source, ref startIndex);
			return new System.Drawing.Point(x, ReadInt(source, ref startIndex));
		}

		public static void WriteRect(byte[] destination, ref int startIndex, System.Windows.Rect value)
		{
			// A Rect takes 32 bytes as four doubles: X, Y, Width, Height.
			WriteDouble(destination, ref startIndex, value.X);
			WriteDouble(destination, ref startIndex, value.Y);
			WriteDouble(destination, ref startIndex, value.Width);
			WriteDouble(destination, ref startIndex, value.Height);
		}

		public static System.Windows.Rect ReadRect(byte[] source, ref int startIndex)
		{
			double x = ReadDouble(source, ref startIndex);
			double y = ReadDouble(source, ref startIndex);
			double width = ReadDouble(source, ref startIndex);
			return new System.Windows.Rect(x, y, width, ReadDouble(source, ref startIndex));
		}

		public static void WriteRectangle(byte[] destination, ref int startIndex, System.Drawing.Rectangle value)
		{
			// A Rectangle takes 16 bytes as four ints in the same order as Rect.
			WriteInt(destination, ref startIndex, value.X);
			WriteInt(destination, ref startIndex, value.Y);
			WriteInt(destination, ref startIndex, value.Width);
			WriteInt(destination, ref startIndex, value.Height);
		}

		public static System.Drawing.Rectangle ReadRectangle(byte[] source, ref int startIndex)
		{
			int x = ReadInt(source, ref startIndex);
			int y = ReadInt(source, ref startIndex);
			int width = ReadInt(source, ref startIndex);
			return new System.Drawing.Rectangle(x, y, width, ReadInt(source, ref startIndex));
		}

		public static void WriteString(byte[] destination, ref int startIndex, string value)
		{
			// A null string becomes a length of -1 and reads back as null. For example, "ab" is
			// written as the int 2 and then two UTF-8 bytes, which is 6 bytes in all.
			WriteBytes(destination, ref startIndex, value == null ? null : Encoding.UTF8.GetBytes(value));
		}

		public static string ReadString(byte[] source, ref int startIndex)
		{
			byte[] bytes = ReadBytes(source, ref startIndex);
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}

		public static void WriteColor(byte[] destination, ref int startIndex, System.Windows.Media.Color color)
		{
			// The colour takes four single bytes in A, R, G, B order, so byte order does not
			// matter, and ReadColor reads them in the same order.
			destination[startIndex++] = color.A;
			destination[startIndex++] = color.R;
			destination[startIndex++] = color.G;
			destination[startIndex++] = color.B;
		}

		public static System.Windows.Media.Color ReadColor(byte[] source, ref int startIndex)
		{
			// The four bytes are read by offset before startIndex is advanced, so the cursor moves
			// only once the colour has been built.
			var color = System.Windows.Media.Color.FromArgb(source[startIndex], source[startIndex + 1], source[startIndex + 2], source[startIndex + 3]);
			startIndex += 4;
			return color;
		}

		public static void WriteBytes(byte[] destination, ref int startIndex, byte[] bytes)
		{
			// The int length prefix is always written, so even a null array uses 4 bytes.
			WriteInt(destination, ref startIndex, bytes == null ? -1 : bytes.Length);
			if (bytes != null)
				CopyIn(destination, ref startIndex, bytes);
		}

		public static byte[] ReadBytes(byte[] source, ref int startIndex)
		{
			int length = ReadInt(source, ref startIndex);
			// Any negative length gives null, and a length of 0 gives an empty array. A positive
			// length larger than the bytes that remain makes Array.Copy throw.
			return length < 0 ? null : CopyOut(source, ref startIndex, length);
		}
	}
}
