using System;

namespace Calrevel.Common
{
    /// <summary>
    /// The elements that BlendImageGenerator draws into a blend image.
    /// </summary>
    [Flags]
    public enum BlendImageOptions
    {
        Blend = 1,
        BlackLevel = 2
    }
}
