/*
 * Flattens a VNC source into one CSV row: shared fields sit in Base, titling sits in Title, and
 * the rest are VNC-specific values copied from BulkSource.
 */
namespace Calrevel.Vallara.ImportExport.Sources
{
    public class BulkTemplateVnc
    {
        public BulkTemplateBase Base { get; set; }

        public bool OverrideDefaultBitrate { get; set; }
        public int? DefaultBitrate { get; set; }

        public string Password { get; set; }

        public int DisplayIndex { get; set; }

        public string SourceAddress { get; set; }
        public int Port { get; set; }

        public bool AllowInteraction { get; set; }

        public bool Manned { get; set; }

        public BulkTemplateTitleInfo Title { get; set; }

        /// <summary>
        /// Creates the nested Base and Title objects that the map's References columns read from,
        /// and sets the bitrate to 4000, the same value the map uses for an empty field.
        /// </summary>
        public BulkTemplateVnc()
        {
            Base = new BulkTemplateBase();
            Title = new BulkTemplateTitleInfo();

            DefaultBitrate = 4000;
        }

        public BulkTemplateVnc(BulkSource s)
        {
            Base = new BulkTemplateBase(s);

            OverrideDefaultBitrate = s.OverrideDefaultBitrate;
            DefaultBitrate = s.Bitrate;

            Password = s.VncPassword;

            DisplayIndex = s.DisplayIndex;

            SourceAddress = s.Address;
            Port = s.Port;

            AllowInteraction = s.HasReachBack;

            Manned = s.IsManned;

            Title = new BulkTemplateTitleInfo(s.TitlingOverrides);
        }
    }
}
