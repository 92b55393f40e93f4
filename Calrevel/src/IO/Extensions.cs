using System;
using System.Net;
using System.Windows;
using System.Windows.Media;

namespace Calrevel.IO
{
	/// <summary>
	/// Byte-array extension methods that read or write a value at startIndex and move it past the
	/// bytes used. The caller must provide a buffer large enough to hold them.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Writes a Guid to the output stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The value to write to the output stream.</param>
		public static void WriteGuid(this byte[] destination, ref int startIndex, Guid value)
		{
			// Forwards to SerializationHelper, so the byte layout is decided there; the matching
			// Read method must be used to decode it.
			SerializationHelper.WriteGuid(destination, ref startIndex, value);
		}

		/// <summary>
		/// Reads a Guid from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The Guid value read in from the input stream.</returns>
		public static Guid ReadGuid(this byte[] source, ref int startIndex)
		{
			// startIndex moves on by the number of bytes read, so reads have to come in the same
			// order the writes were made.
			return SerializationHelper.ReadGuid(source, ref startIndex);
		}

		/// <summary>
		/// Writes a double to the stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The value to write to the stream.</param>
		public static void WriteDouble(this byte[] destination, ref int startIndex, double value)
		{
			SerializationHelper.WriteDouble(destination, ref startIndex, value);
		}

		/// <summary>
		/// Reads a double from the stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The double value read in from the stream.</returns>
		public static double ReadDouble(this byte[] source, ref int startIndex)
		{
			// Reads the layout written by WriteDouble, which is decided by SerializationHelper.
			return SerializationHelper.ReadDouble(source, ref startIndex);
		}

		/// <summary>
		/// Writes a float to the output stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The value to write to the output stream.</param>
		public static void WriteFloat(this byte[] destination, ref int startIndex, float value)
		{
			SerializationHelper.WriteFloat(destination, ref startIndex, value);
		}

		/// <summary>
		/// Reads a float from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The float value read in from the input stream.</returns>
		public static float ReadFloat(this byte[] source, ref int startIndex)
		{
			// Reads the layout written by WriteFloat, which is decided by SerializationHelper.
			return SerializationHelper.ReadFloat(source, ref startIndex);
		}

		/// <summary>
		/// Writes an int to the output stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The value to write to the output stream.</param>
		public static void WriteInt(this byte[] destination, ref int startIndex, int value)
		{
			SerializationHelper.WriteInt(destination, ref startIndex, value);
		}

		/// <summary>
		/// Reads an int from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The int value read in from the input stream.</returns>
		public static int ReadInt(this byte[] source, ref int startIndex)
		{
			// Reads the layout written by WriteInt, which is decided by SerializationHelper.
			return SerializationHelper.ReadInt(source, ref startIndex);
		}

		/// <summary>
		/// Writes a point to the output stream.
		/// </summary>
		/// <param name="source">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The point to write to the stream.</param>
		public static void WritePoint(this byte[] source, ref int startIndex, System.Windows.Point value)
		{
			// The WPF Point has double coordinates and is read back with ReadPoint.
			SerializationHelper.WritePoint(source, ref startIndex, value);
		}

		/// <summary>
		/// Reads a point from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The point value read in from the stream.</returns>
		public static System.Windows.Point ReadPoint(this byte[] source, ref int startIndex)
		{
			return SerializationHelper.ReadPoint(source, ref startIndex);
		}

		/// <summary>
		/// Writes a point to the output stream.
		/// </summary>
		/// <param name="source">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The point to write to the stream.</param>
		public static void WritePoint(this byte[] source, ref int startIndex, System.Drawing.Point value)
		{
			// The GDI+ Point overload must be read back with ReadPoint2, not ReadPoint, since the
			// two types go through different SerializationHelper methods.
			SerializationHelper.WritePoint(source, ref startIndex, value);
		}

		/// <summary>
		/// Reads a point from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The point value read in from the stream.</returns>
		public static System.Drawing.Point ReadPoint2(this byte[] source, ref int startIndex)
		{
			// This method has a different name because an overload cannot differ only by return
			// type.
			return SerializationHelper.ReadPoint2(source, ref startIndex);
		}

		/// <summary>
		/// Writes a rectangle to the output stream.
		/// </summary>
		/// <param name="source">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The rectangle to write to the output stream.</param>
		public static void WriteRect(this byte[] source, ref int startIndex, Rect value)
		{
			// The WPF Rect is read back with ReadRect, and the GDI+ Rectangle with ReadRectangle.
			SerializationHelper.WriteRect(source, ref startIndex, value);
		}

		/// <summary>
		/// Reads a rectangle from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The rectangle value read in from the input stream.</returns>
		public static Rect ReadRect(this byte[] source, ref int startIndex)
		{
			return SerializationHelper.ReadRect(source, ref startIndex);
		}
		/// <summary>
		/// Writes a rectangle to the output stream.
		/// </summary>
		/// <param name="source">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The rectangle to write to the output stream.</param>
		public static void WriteRectangle(this byte[] source, ref int startIndex, System.Drawing.Rectangle value)
		{
			SerializationHelper.WriteRectangle(source, ref startIndex, value);
		}

		/// <summary>
		/// Reads a rectangle from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The rectangle value read in from the input stream.</returns>
		public static System.Drawing.Rectangle ReadRectangle(this byte[] source, ref int startIndex)
		{
			return SerializationHelper.ReadRectangle(source, ref startIndex);
		}

		/// <summary>
		/// Writes a ushort to the output stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The value to write to the output stream.</param>
		public static void WriteUshort(this byte[] destination, ref int startIndex, UInt16 value)
		{
			// The write method is named WriteUshort and the read method ReadUShort, which differ
			// in the casing of the S.
			SerializationHelper.WriteUShort(destination, ref startIndex, value);
		}

		/// <summary>
		/// Reads a ushort from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The ushort value read in from the input stream.</returns>
		public static UInt16 ReadUShort(this byte[] source, ref int startIndex)
		{
			return SerializationHelper.ReadUShort(source, ref startIndex);
		}

		/// <summary>
		/// Writes a string to the output stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="value">The value to write to the output stream.</param>
		public static void WriteString(this byte[] destination, ref int startIndex, string value)
		{
			// The string encoding and any length prefix are decided by SerializationHelper.
			SerializationHelper.WriteString(destination, ref startIndex, value);
		}

		/// <summary>
		/// Reads a string from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The string value read in from the input stream.</returns>
		public static string ReadString(this byte[] source, ref int startIndex)
		{
			return SerializationHelper.ReadString(source, ref startIndex);
		}

		/// <summary>
		/// Writes a color to the output stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="color">The value to write to the output stream.</param>
		public static void WriteColor(this byte[] destination, ref int startIndex, System.Windows.Media.Color color)
		{
			// Writes a WPF Media colour, not a System.Drawing colour.
			SerializationHelper.WriteColor(destination, ref startIndex, color);
		}

		/// <summary>
		/// Reads a color from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The color value read in from the input stream.</returns>
		public static System.Windows.Media.Color ReadColor(this byte[] source, ref int startIndex)
		{
			return SerializationHelper.ReadColor(source, ref startIndex);
		}

		/// <summary>
		/// Writes an IPAdress to the output stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="address">The IP address to write to the stream.</param>
		public static void WriteIPAddress(this byte[] destination, ref int startIndex, IPAddress address)
		{
			// If the address is not valid …
			if (address == null)
			{
				// Encode that the address is invalid.
				destination[startIndex++] = 0;
				// Only one byte is written, a length of 0, which ReadIPAddress turns back into
				// null.
				return;
			}

			// Get the address bytes.
			byte[] addressArray = address.GetAddressBytes();

			// Write the total address bytes followed by the address bytes.
			destination[startIndex++] = (byte)addressArray.Length;

			// Move the bytes.
			Array.Copy(addressArray, 0, destination, startIndex, addressArray.Length);
			// Layout is one length byte followed by the address bytes: 4 for IPv4 and 16 for IPv6,
			// for a total of 5 or 17 bytes.
			startIndex += addressArray.Length;
		}

		/// <summary>
		/// Reads an IPAddress from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The IP address read in from the input stream.</returns>
		public static IPAddress ReadIPAddress(this byte[] source, ref int startIndex)
		{
			// Special case for null IP Address.
			if (source[startIndex++] == 0)
				return null;

			// Get the address byte length.
			int length = source[startIndex - 1];

			// Create a buffer of the correct length.
			byte[] addressArray = new byte[length];

			// Move the bytes.
			Array.Copy(source, startIndex, addressArray, 0, length);
			// The length byte has already been used here, so startIndex points past the whole
			// record.
			startIndex += length;

			// Return an IPAddress object.
			return new IPAddress(addressArray);
		}

		/// <summary>
		/// Writes a byte array to the output stream.
		/// </summary>
		/// <param name="destination">The output stream.</param>
		/// <param name="startIndex">The starting location in the output stream.</param>
		/// <param name="bytes">The value to write to the output stream.</param>
		public static void WriteBytes(this byte[] destination, ref int startIndex, byte[] bytes)
		{
			// The array's length encoding is decided by SerializationHelper.
			SerializationHelper.WriteBytes(destination, ref startIndex, bytes);
		}

		/// <summary>
		/// Reads a byte array from the input stream.
		/// </summary>
		/// <param name="source">The input stream.</param>
		/// <param name="startIndex">The starting location in the input stream.</param>
		/// <returns>The byte array read in from the input stream.</returns>
		public static byte[] ReadBytes(this byte[] source, ref int startIndex)
		{
			return SerializationHelper.ReadBytes(source, ref startIndex);
		}
	}
}
