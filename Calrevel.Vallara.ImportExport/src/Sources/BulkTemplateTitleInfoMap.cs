/*
 * Tells CsvHelper how BulkTemplateTitleInfo properties become CSV columns: each map gives the
 * header text and the value used when a field is empty on reading. The defaults mirror the values
 * set by the class's parameterless constructor, so a template row and an imported row with blank
 * cells start from the same settings.
 */
using CsvHelper.Configuration;

namespace Calrevel.Vallara.ImportExport.Sources
{
    public sealed class BulkTemplateTitleInfoMap : ClassMap<BulkTemplateTitleInfo>
    {
        public BulkTemplateTitleInfoMap()
        {
            Map(x => x.OverrideTitling).Name(@"Override Titling").Default(false);
            // No Name is given, so the header is the property name, Visibility.
            Map(x => x.Visibility).Default(true);
            Map(x => x.TitlesOn).Name(@"Titles On").Default(true);
            Map(x => x.IsFontFamilyOverridden).Name(@"Is Font Family Overridden").Default(false);
            Map(x => x.FontFamily).Name(@"Font Family").Default("Arial");
            Map(x => x.IsFontSizeOverridden).Name(@"Is Font Size Overridden").Default(false);
            Map(x => x.FontSize).Name(@"Font Size").Default(20);
            Map(x => x.IsFontColorOverridden).Name(@"Is Font Color Overridden").Default(false);
            Map(x => x.FontColor).Name(@"Font Color").Default("#FFFFFF");
            Map(x => x.IsBoldOverridden).Name(@"Is Bold Overridden").Default(false);
            Map(x => x.IsBold).Name(@"Is Bold").Default(false);
            Map(x => x.IsItalicOverridden).Name(@"Is Italic Overridden").Default(false);
            Map(x => x.IsItalic).Name(@"Is Italic").Default(false);
            Map(x => x.IsUnderlineOverridden).Name(@"Is Underline Overridden").Default(false);
            Map(x => x.IsUnderlined).Name(@"Is Underlined").Default(false);
            Map(x => x.IsBackgroundOverridden).Name(@"Is Background Overridden").Default(false);
            Map(x => x.FontBackground).Name(@"Font Background").Default("#000000");
            Map(x => x.IsFontStrokeOverridden).Name(@"Is Font Stroke Overridden").Default(false);
            Map(x => x.StrokeColor).Name(@"Stroke Color").Default("#000000");
            Map(x => x.IsStrokeSizeOverridden).Name(@"Is Stroke Size Overridden").Default(false);
            Map(x => x.StrokeThickness).Name(@"Stroke Thickness").Default(1);
            // The headers use the word Alignment though the flags are named HPosition and
            // VPosition, and CSV files must carry these header texts.
            Map(x => x.IsHPositionOverridden).Name(@"Is H-Alignment Overridden").Default(false);
            // Stored as text; ConvertToHPosition reads it back when converting to the source
            // model.
            Map(x => x.HorizontalAlignment).Name(@"Horizontal Alignment").Default("Left");
            Map(x => x.IsVPositionOverridden).Name(@"Is V-Alignment Overridden").Default(false);
            Map(x => x.VerticalAlignment).Name(@"Vertical Alignment").Default("Above");
        }
    }
}
