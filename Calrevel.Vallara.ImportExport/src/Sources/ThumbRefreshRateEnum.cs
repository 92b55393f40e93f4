/*
 * Lists thumbnail refresh choices, each with a Description attribute holding its display text.
 */
using System.ComponentModel;

namespace Calrevel.Vallara.ImportExport.Sources
{
    public enum ThumbRefreshRateEnum
    {
        [Description("Never")]
        Never,

        [Description("Less Frequently")]
        LessFrequently,

        [Description("Normal")]
        Normal,

        [Description("More Frequently")]
        MoreFrequently
    }
}
