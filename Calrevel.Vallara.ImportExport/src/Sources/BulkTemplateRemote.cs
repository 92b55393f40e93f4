/*
 * Maps one CSV row of the Remote template. BulkTemplateRemoteMap names the columns and their
 * empty-field defaults, and inlines the shared and title columns through BulkTemplateBaseMap and
 * BulkTemplateTitleInfoMap. BulkTemplateRemote holds the row, built either by its parameterless
 * constructor or from a BulkSource.
 */
using CsvHelper.Configuration;

namespace Calrevel.Vallara.ImportExport.Sources
{
    public class BulkTemplateRemoteMap : ClassMap<BulkTemplateRemote>
    {
        public BulkTemplateRemoteMap()
        {
            References<BulkTemplateBaseMap>(x => x.Base);
            Map(x => x.OverrideDefaultBitrate).Name("Override Default Bitrate").Default(false);
            Map(x => x.DefaultBitrate).Name("Default Bitrate").Default(4000);
            Map(x => x.UserName).Name("User Name");
            Map(x => x.Password);
            Map(x => x.SourceAddress).Name("Source Address");
            // An empty Port column reads as -1, while a BulkSource whose Port was never set gives
            // 0.
            Map(x => x.Port).Default(-1);
            Map(x => x.AllowInteraction).Name("Allow Interaction").Default(false);
            Map(x => x.Manned).Default(false);
            References<BulkTemplateTitleInfoMap>(x => x.Title);
        }
    }

    public class BulkTemplateRemote
    {
        public BulkTemplateBase Base { get; set; }

        public bool OverrideDefaultBitrate { get; set; }

        public int? DefaultBitrate { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string SourceAddress { get; set; }

        public int Port { get; set; }

        public bool AllowInteraction { get; set; }

        public bool Manned { get; set; }

        public BulkTemplateTitleInfo Title { get; set; }

        public BulkTemplateRemote()
        {
            Base = new BulkTemplateBase();
            Title = new BulkTemplateTitleInfo();
            DefaultBitrate = 4000;
        }

        public BulkTemplateRemote(BulkSource s)
        {
            Base = new BulkTemplateBase(s);
            OverrideDefaultBitrate = s.OverrideDefaultBitrate;
            DefaultBitrate = s.Bitrate;
            UserName = s.UserName;
            // The Password column takes the source's RdpPassword, not its RTSP fields.
            Password = s.RdpPassword;
            SourceAddress = s.Address;
            Port = s.Port;
            AllowInteraction = s.HasReachBack;
            Manned = s.IsManned;
            Title = new BulkTemplateTitleInfo(s.TitlingOverrides);
        }
    }
}
