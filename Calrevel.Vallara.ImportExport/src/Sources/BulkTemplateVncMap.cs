/*
 * Maps a BulkTemplateVnc to one CSV row; References flattens the Base and Title maps' columns into
 * that same row alongside the VNC columns.
 */
using CsvHelper.Configuration;

namespace Calrevel.Vallara.ImportExport.Sources
{
    public class BulkTemplateVncMap : ClassMap<BulkTemplateVnc>
    {
        public BulkTemplateVncMap()
        {
            References<BulkTemplateBaseMap>(x => x.Base);
            Map(x => x.OverrideDefaultBitrate).Name(@"Override Default Bitrate").Default(false);
            Map(x => x.DefaultBitrate).Name(@"Default Bitrate").Default(4000);
            Map(x => x.Password);
            Map(x => x.DisplayIndex).Name(@"Display Index").Default(0);
            Map(x => x.SourceAddress).Name(@"Source Address");
            // An empty Port field reads as -1, whereas a new BulkTemplateVnc leaves Port at 0.
            Map(x => x.Port).Default(-1);
            Map(x => x.AllowInteraction).Name(@"Allow Interaction").Default(false);
            Map(x => x.Manned).Default(false);

            References<BulkTemplateTitleInfoMap>(x => x.Title);
        }
    }
}
