/*
 * Holds the columns every template row shares, with BulkTemplateBaseMap giving their headers and
 * empty-field defaults. Each template's map pulls these columns in through References, and each
 * template's BulkSource constructor builds one of these from the same source.
 */
using System;
using System.Linq;
using CsvHelper.Configuration;

namespace Calrevel.Vallara.ImportExport.Sources
{
    public sealed class BulkTemplateBaseMap : ClassMap<BulkTemplateBase>
    {
        public BulkTemplateBaseMap()
        {
            Map(x => x.Id).Default(-1);
            Map(x => x.ToDelete).Default(false);
            Map(x => x.Name);
            Map(x => x.Title);
            Map(x => x.DefaultTreatment).Name("Default Treatment");
            // An empty Group column reads as "{Root}", while the parameterless constructor sets
            // "Root".
            Map(x => x.Group).Default("{Root}");
            Map(x => x.ThumbRefreshRate).Name("Thumb Refresh Rate").Default(ThumbRefreshRateEnum.Normal.GetDescription());
            Map(x => x.ActiveDirectoryGroups).Name("Active Directory Groups");
        }
    }
    public class BulkTemplateBase
    {
        public BulkTemplateBase()
        {
            ThumbRefreshRate = ThumbRefreshRateEnum.Normal.GetDescription();
            Group = "Root";
        }

        public BulkTemplateBase(BulkSource s)
        {
            Id = s.ID;
            Name = s.Name;
            Title = s.TitleText;
            DefaultTreatment = s.TreatmentName;
            Group = s.GroupHierarchy;
            // Round-trips through text so ParseIntoEnum can resolve the number, then stores the
            // member's description, the same form the map's Normal default uses.
            ThumbRefreshRate = Helper.ParseIntoEnum<ThumbRefreshRateEnum>(s.ThumbnailRefresh.ToString()).GetDescription();
            // Joins with a comma and space: ["A", "B"] gives "A, B" and an empty list gives an
            // empty string.
            ActiveDirectoryGroups = String.Join(", ", s.DirectoryServiceGroups);
        }


        // Read/Set values
        public int? Id { get; set; }

        public bool ToDelete { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string DefaultTreatment { get; set; }

        public string Group { get; set; }

        public string ThumbRefreshRate { get; set; }

        public string ActiveDirectoryGroups { get; set; }
    }
}
