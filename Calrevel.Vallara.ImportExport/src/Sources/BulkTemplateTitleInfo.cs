/*
 * Holds the titling settings of one source as flat, CSV-friendly properties and converts them to
 * and from BulkSourceTitleInfo. Each setting is paired with a flag saying whether it is
 * overridden, and both directions copy the pair as a unit. Horizontal and vertical positions are
 * kept here as enum names in strings. The copy constructor turns the enums into text, and
 * ConvertToTitlingOverrides parses the text back, falling back to a default position for any
 * string it does not recognise.
 */
namespace Calrevel.Vallara.ImportExport.Sources
{
    public class BulkTemplateTitleInfo
    {
        /// <summary>
        /// Sets the values a fresh row carries, which match the defaults the CSV map applies to
        /// empty fields; all override flags, including OverrideTitling, stay false.
        /// </summary>
        public BulkTemplateTitleInfo()
        {
            Visibility = true;
            TitlesOn = true;

            FontFamily = "Arial";
            FontSize = 20;
            FontColor = "#FFFFFF";

            FontBackground = "#000000";

            StrokeColor = "#000000";
            StrokeThickness = 1;
            HorizontalAlignment = "Left";

            VerticalAlignment = "Above";
        }

        public bool OverrideTitling { get; set; }
        /// <summary>
        /// Copied to and from IsEnabledOverridden on BulkSourceTitleInfo, not IsEnabled; TitlesOn
        /// is the property that carries IsEnabled.
        /// </summary>
        public bool Visibility { get; set; }
        public bool TitlesOn { get; set; }

        public bool IsFontFamilyOverridden { get; set; }
        public string FontFamily { get; set; }

        public bool IsFontSizeOverridden { get; set; }
        public double FontSize { get; set; }

        public bool IsFontColorOverridden { get; set; }
        public string FontColor { get; set; }

        public bool IsBoldOverridden { get; set; }
        public bool IsBold { get; set; }

        public bool IsItalicOverridden { get; set; }
        public bool IsItalic { get; set; }

        public bool IsUnderlineOverridden { get; set; }
        public bool IsUnderlined { get; set; }

        public bool IsBackgroundOverridden { get; set; }
        public string FontBackground { get; set; }

        public bool IsFontStrokeOverridden { get; set; }
        public string StrokeColor { get; set; }

        public bool IsStrokeSizeOverridden { get; set; }
        public float StrokeThickness { get; set; }

        public bool IsHPositionOverridden { get; set; }
        public string HorizontalAlignment { get; set; }

        public bool IsVPositionOverridden { get; set; }
        public string VerticalAlignment { get; set; }

        /// <summary>
        /// Copies every setting from the source model, and the enum positions become their names,
        /// so an HPosition of Center yields the string "Center", which ConvertToHPosition later
        /// reads back.
        /// </summary>
        public BulkTemplateTitleInfo(BulkSourceTitleInfo t)
        {
            OverrideTitling = t.AreOverridesEnabled;
            Visibility = t.IsEnabledOverridden;
            TitlesOn = t.IsEnabled;

            IsFontFamilyOverridden = t.IsFontFamilyOverridden;
            FontFamily = t.FontFamily;

            IsFontSizeOverridden = t.IsFontSizeOverridden;
            FontSize = t.FontSize;

            IsFontColorOverridden = t.IsForegroundOverridden;
            FontColor = t.Foreground;

            IsBoldOverridden = t.IsBoldOverridden;
            IsBold = t.IsBold;

            IsItalicOverridden = t.IsItalicOverridden;
            IsItalic = t.IsItalic;

            IsUnderlineOverridden = t.IsUnderlineOverridden;
            IsUnderlined = t.IsUnderlined;

            IsBackgroundOverridden = t.IsBackgroundOverridden;
            FontBackground = t.Background;

            IsFontStrokeOverridden = t.IsFontStrokeOverridden;
            StrokeColor = t.FontStroke;

            IsStrokeSizeOverridden = t.IsStrokeSizeOverridden;
            StrokeThickness = t.StrokeSize;

            IsHPositionOverridden = t.IsHPositionOverridden;
            HorizontalAlignment = t.HPosition.ToString();

            IsVPositionOverridden = t.IsVPositionOverridden;
            VerticalAlignment = t.VPosition.ToString();
        }

        /// <summary>
        /// Builds the model back from the flat fields, pairing each value with its override flag
        /// the same way the copy constructor reads them. A row copied in and out keeps its values
        /// unless a position string is not one of the recognised names.
        /// </summary>
        public BulkSourceTitleInfo ConvertToTitlingOverrides()
        {
            return new BulkSourceTitleInfo
            {
                AreOverridesEnabled = OverrideTitling,
                IsEnabledOverridden = Visibility,
                IsEnabled = TitlesOn,

                IsFontFamilyOverridden = IsFontFamilyOverridden,
                FontFamily = FontFamily,

                IsFontSizeOverridden = IsFontSizeOverridden,
                FontSize = FontSize,

                IsForegroundOverridden = IsFontColorOverridden,
                Foreground = FontColor,

                IsBoldOverridden = IsBoldOverridden,
                IsBold = IsBold,

                IsItalicOverridden = IsItalicOverridden,
                IsItalic = IsItalic,

                IsUnderlineOverridden = IsUnderlineOverridden,
                IsUnderlined = IsUnderlined,

                IsBackgroundOverridden = IsBackgroundOverridden,
                Background = FontBackground,

                IsFontStrokeOverridden = IsFontStrokeOverridden,
                FontStroke = StrokeColor,

                IsStrokeSizeOverridden = IsStrokeSizeOverridden,
                StrokeSize = StrokeThickness,

                IsHPositionOverridden = IsHPositionOverridden,
                HPosition = ConvertToHPosition(HorizontalAlignment),

                IsVPositionOverridden = IsVPositionOverridden,
                VPosition = ConvertToVPostition(VerticalAlignment),
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Right" gives Right, while "right", an empty
        /// string or null fall to the default branch and give Left.
        /// </summary>
        private TitleHPosition ConvertToHPosition(string pos)
        {
            switch (pos)
            {
                case "Center":
                    return TitleHPosition.Center;

                case "Left":
                    return TitleHPosition.Left;

                case "Right":
                    return TitleHPosition.Right;

                default:
                    return TitleHPosition.Left;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the five enum names; anything else, such as "middle" or
        /// null, gives Top, which differs from the "Above" a new instance starts with.
        /// </summary>
        private TitleVPosition ConvertToVPostition(string pos)
        {
            switch (pos)
            {
                case "Top":
                    return TitleVPosition.Top;

                case "Above":
                    return TitleVPosition.Above;

                case "Below":
                    return TitleVPosition.Below;

                case "Bottom":
                    return TitleVPosition.Bottom;

                case "Middle":
                    return TitleVPosition.Middle;

                default:
                    return TitleVPosition.Top;
            }
        }
    }
}
