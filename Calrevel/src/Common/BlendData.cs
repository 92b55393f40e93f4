using System;

namespace Calrevel.Common
{
    /// <summary>
    /// Edge blending of one output: an edge for each side, the curve the ramps follow and the
    /// black level.
    /// </summary>
    public class BlendData
    {
        private readonly BlendEdge[] edges = { new BlendEdge(), new BlendEdge(), new BlendEdge(), new BlendEdge() };

        public BlendCalculations BlendCalcType { get; set; }

        /// <summary>
        /// Black level in percent.
        /// </summary>
        public float BlackLevel { get; set; }

        /// <summary>
        /// Returns the configured edge that lies on the given edge of the output once the edges
        /// are turned clockwise by the rotation: at 90 degrees the left edge lies on top.
        /// </summary>
        public BlendEdge GetEdge(OutputEdge edge, RotationAngle rotation)
        {
            int quarterTurns = (int)rotation / 90;
            return edges[((int)edge - quarterTurns % 4 + 4) % 4];
        }
    }
}
