using System;

namespace Calrevel.Common
{
    /// <summary>
    /// The 128-byte base block of a display's EDID (VESA E-EDID). Detailed timing descriptors are
    /// written into its four 18-byte description blocks, which start at byte 54.
    /// </summary>
    public class EdidData
    {
        private const int DescriptionBlockOffset = 54;
        private const int DescriptionBlockLength = 18;

        /// <summary>
        /// The base block: the fixed header, the description blocks, and the checksum in the last
        /// byte, kept so that all 128 bytes add up to zero.
        /// </summary>
        public byte[] Block { get; private set; }

        public EdidData()
        {
            Block = new byte[128];
            Array.Copy(new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 }, Block, 8);
            UpdateChecksum();
        }

        /// <summary>
        /// Writes the description as the detailed timing descriptor at the given block index (0 to
        /// 3). The sync offsets are not carried by the description and stay zero.
        /// </summary>
        public void SetDescriptionBlock(EdidDetailedTimingDescription description, int index)
        {
            var d = new byte[DescriptionBlockLength];
            int pixelClock = description.PixelClockFrequency * 100;
            d[0] = (byte)pixelClock;
            d[1] = (byte)(pixelClock >> 8);
            d[2] = (byte)description.HActive;
            d[3] = (byte)description.HBlanking;
            d[4] = (byte)(((description.HActive >> 8) & 0x0F) << 4 | ((description.HBlanking >> 8) & 0x0F));
            d[5] = (byte)description.VActive;
            d[6] = (byte)description.VBlanking;
            d[7] = (byte)(((description.VActive >> 8) & 0x0F) << 4 | ((description.VBlanking >> 8) & 0x0F));
            d[9] = (byte)description.HSyncPulseWidth;
            d[10] = (byte)(description.VSyncPulseWidth & 0x0F);
            d[11] = (byte)(((description.HSyncPulseWidth >> 8) & 0x03) << 4 | ((description.VSyncPulseWidth >> 4) & 0x03));
            d[12] = (byte)description.HImageSizeInMM;
            d[13] = (byte)description.VImageSizeInMM;
            d[14] = (byte)(((description.HImageSizeInMM >> 8) & 0x0F) << 4 | ((description.VImageSizeInMM >> 8) & 0x0F));
            d[15] = (byte)description.HBorderSize;
            d[16] = (byte)description.VBorderSize;
            // Bit 7 interlaced, bits 6-5 and 0 stereo, bits 4-3 = 11 digital separate sync, bit 2
            // vertical and bit 1 horizontal polarity (1 = positive).
            int stereo = (int)description.StereoMode;
            d[17] = (byte)((description.Interlaced ? 0x80 : 0) | ((stereo >> 1) & 0x03) << 5 | 0x18
                | (int)description.VerticalPolarity << 2 | (int)description.HorizontalPolarity << 1 | (stereo & 0x01));
            Array.Copy(d, 0, Block, DescriptionBlockOffset + DescriptionBlockLength * index, DescriptionBlockLength);
            UpdateChecksum();
        }

        private void UpdateChecksum()
        {
            int sum = 0;
            for (int i = 0; i < Block.Length - 1; i++)
                sum += Block[i];
            Block[Block.Length - 1] = (byte)(-sum & 0xFF);
        }

        /// <summary>
        /// One detailed timing: sizes in pixels or lines, the pixel clock in MHz and the image
        /// size in millimetres.
        /// </summary>
        public class EdidDetailedTimingDescription
        {
            public int PixelClockFrequency { get; set; }

            public int HActive { get; set; }

            public int HBlanking { get; set; }

            public int HSyncPulseWidth { get; set; }

            public int HBorderSize { get; set; }

            public int HImageSizeInMM { get; set; }

            public EdidPolarity HorizontalPolarity { get; set; }

            public int VActive { get; set; }

            public int VBlanking { get; set; }

            public int VSyncPulseWidth { get; set; }

            public int VBorderSize { get; set; }

            public int VImageSizeInMM { get; set; }

            public EdidPolarity VerticalPolarity { get; set; }

            public bool Interlaced { get; set; }

            public bool Serrated { get; set; }

            public EdidStereoMode StereoMode { get; set; }
        }
    }
}
