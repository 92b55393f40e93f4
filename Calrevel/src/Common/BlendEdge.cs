namespace Calrevel.Common
{
    /// <summary>
    /// Blend settings of one output edge: the blend ramp's width and curve controls, and the
    /// black-level ramp's position and rounding.
    /// </summary>
    public class BlendEdge
    {
        public bool IsBlendEnabled { get; set; }

        /// <summary>
        /// Width of the blend ramp in pixels.
        /// </summary>
        public int BlendSize { get; set; }

        public float GammaControl1 { get; set; }

        public float BezierControl1 { get; set; }

        public float BezierControl2 { get; set; }

        public float VelocityControl1 { get; set; }

        public float VelocityControl2 { get; set; }

        public bool IsBlackLevelEnabled { get; set; }

        public int BlackLevelRampStart { get; set; }

        public int BlackLevelRampEnd { get; set; }

        public float BlackLevelRampRound1 { get; set; }

        public float BlackLevelRampRound2 { get; set; }
    }
}
