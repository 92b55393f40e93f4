/*
 * Holds the timing of one video output as plain settable properties with no checks or derived
 * values: identity and factory flag, vertical and horizontal totals, active sizes, porches and
 * sync widths, and the sync type, equalisation and serration settings.
 */
namespace Calrevel.Common
{
    /// <summary>
    /// Timing of a video output: a factory catalogue entry or one made from a VesaFormat.
    /// </summary>
    public class CoreOutputConfigBase
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public bool IsFactory { get; set; }

        public bool IsInterlaced { get; set; }

        public VerticalRefreshRate RefreshRate { get; set; }

        public int VTotal { get; set; }

        public int VActive { get; set; }

        /// <summary>
        /// The vertical front porch and sync width are floats while the horizontal ones are ints,
        /// so the vertical values can hold fractional line counts.
        /// </summary>
        public float VFrontPorch { get; set; }

        public float VSyncWidth { get; set; }

        public int HTotal { get; set; }

        public int HActive { get; set; }

        public int HFrontPorch { get; set; }

        public int HSyncWidth { get; set; }

        public int PostSerrationEnd { get; set; }

        public OutputSyncType SyncType { get; set; }

        public OutputEq Eq { get; set; }

        public float PreEqPulses { get; set; }

        public float PostEqPulses { get; set; }

        public OutputSerrations Serrations { get; set; }
    }
}
