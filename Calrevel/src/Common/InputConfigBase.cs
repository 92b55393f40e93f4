namespace Calrevel.Common
{
    /// <summary>
    /// Timing of a video input, as VesaFormat.CopyTo fills it.
    /// </summary>
    public class InputConfigBase
    {
        /// <summary>
        /// Pixels from the start of horizontal sync to the first active pixel.
        /// </summary>
        public int HHoldOff { get; set; }

        /// <summary>
        /// Lines from the start of vertical sync to the first active line.
        /// </summary>
        public int VHoldOff { get; set; }

        public int HActive { get; set; }

        public int HTotal { get; set; }

        public int VActive { get; set; }

        public int VTotal { get; set; }

        public bool Interlaced { get; set; }

        public float VerticalFreq { get; set; }

        public float AspectRatio { get; set; }

        public InputSyncType SyncType { get; set; }
    }
}
