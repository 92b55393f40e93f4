/*
 * Maps one CSV row of the App template. BulkTemplateAppMap names the columns and their empty-field
 * defaults, and inlines the shared columns through BulkTemplateBaseMap and the title columns
 * through BulkTemplateTitleInfoMap. BulkTemplateApp holds the row, built either by its
 * parameterless constructor or from a BulkSource.
 */
using CsvHelper.Configuration;

namespace Calrevel.Vallara.ImportExport.Sources 
{
    public class BulkTemplateAppMap : ClassMap<BulkTemplateApp>
    {
        public BulkTemplateAppMap()
        {
            // References lays the base columns out in this same row rather than as a separate
            // record.
            References<BulkTemplateBaseMap>(x => x.Base);
            Map(x => x.OverrideDefaultBitrate).Name("Override Default Bitrate").Default(false);
            Map(x => x.DefaultBitrate).Name("Default Bitrate").Default(4000);
            Map(x => x.WebsiteUrl).Name("Website Url");
            Map(x => x.OverrideDefaultCommand).Name("Override Default Command").Default(false);
            Map(x => x.AllowInteraction).Name("Allow Interaction").Default(false);
            // With no Name call the header is the property name, Manned.
            Map(x => x.Manned).Default(false);
            References<BulkTemplateTitleInfoMap>(x => x.Title);
        }
    }
    public class BulkTemplateApp
    {
        public BulkTemplateBase Base { get; set; }

        public bool OverrideDefaultBitrate { get; set; }

        public int? DefaultBitrate { get; set; }

        public string WebsiteUrl { get; set; }

        public bool OverrideDefaultCommand { get; set; }

        public bool AllowInteraction { get; set; }

        public bool Manned { get; set; }

        public BulkTemplateTitleInfo Title { get; set; }

        public BulkTemplateApp()
        {
            Base = new BulkTemplateBase();
            Title = new BulkTemplateTitleInfo();
            DefaultBitrate = 4000;
        }

        public BulkTemplateApp(BulkSource s)
        {
            Base = new BulkTemplateBase(s);
            OverrideDefaultBitrate = s.OverrideDefaultBitrate;
            // Copied as is, so a null Bitrate stays null here instead of taking the 4000 default.
            DefaultBitrate = s.Bitrate;
            WebsiteUrl = s.ApplicationCommand;
            OverrideDefaultCommand = s.IsCommandLineOverridden;
            AllowInteraction = s.HasReachBack;
            Manned = s.IsManned;
            Title = new BulkTemplateTitleInfo(s.TitlingOverrides);
        }
    }
}
