/*
 * Maps one CSV row of the Dvi template. BulkTemplateDviMap names the columns and their empty-field
 * defaults, and inlines the shared and title columns through BulkTemplateBaseMap and
 * BulkTemplateTitleInfoMap. BulkTemplateDvi holds the row, built either by its parameterless
 * constructor or from a BulkSource.
 */
using CsvHelper.Configuration;

namespace Calrevel.Vallara.ImportExport.Sources
{
    public class BulkTemplateDviMap : ClassMap<BulkTemplateDvi>
    {
        public BulkTemplateDviMap()
        {
            References<BulkTemplateBaseMap>(x => x.Base);
            Map(x => x.OverrideDefaultBitrate).Name("Override Default Bitrate").Default(false);
            Map(x => x.DefaultBitrate).Name("Default Bitrate").Default(4000);
            Map(x => x.PhoenixNode).Name("Phoenix Node");
            // An empty Input column reads as "A", while the parameterless constructor leaves Input
            // null.
            Map(x => x.Input).Default("A");
            Map(x => x.AllowInteraction).Name("Allow Interaction").Default(false);
            Map(x => x.AudioAllowed).Name("Audio Allowed").Default(false);
            Map(x => x.Manned).Default(false);
            References<BulkTemplateTitleInfoMap>(x => x.Title);
        }
    }
    public class BulkTemplateDvi
    {
        public BulkTemplateBase Base { get; set; }

        public bool OverrideDefaultBitrate { get; set; }

        public int? DefaultBitrate { get; set; }

        public string PhoenixNode { get; set; }

        public string Input { get; set; }

        public bool AllowInteraction { get; set; }

        public bool AudioAllowed { get; set; }

        public bool Manned { get; set; }

        public BulkTemplateTitleInfo Title { get; set; }

        public BulkTemplateDvi()
        {
            Base = new BulkTemplateBase();
            Title = new BulkTemplateTitleInfo();
            // Matches the 4000 default the map gives an empty Default Bitrate column.
            DefaultBitrate = 4000;
        }

        public BulkTemplateDvi(BulkSource s)
        {
            Base = new BulkTemplateBase(s);
            OverrideDefaultBitrate = s.OverrideDefaultBitrate;
            DefaultBitrate = s.Bitrate;
            // Phoenix Node carries the source's VallaraEncoderName and Input its
            // ChannelIndexLabel, which BulkSource leaves null unless it is set.
            PhoenixNode = s.VallaraEncoderName;
            Input = s.ChannelIndexLabel;
            AudioAllowed = s.HasAudio;
            AllowInteraction = s.HasReachBack;
            Manned = s.IsManned;
            Title = new BulkTemplateTitleInfo(s.TitlingOverrides);
        }
    }
}
