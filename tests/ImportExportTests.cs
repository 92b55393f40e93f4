/*
 * Checks the CSV templates used to import and export sources in bulk. Blank templates must write
 * headings and one default row, and exported values must appear under the right headings. An
 * unmapped refresh value must fail, and titling must convert back with fallbacks for unknown
 * positions. Enum parsing for import is checked as well. The written bytes are parsed back with
 * CsvHelper so the assertions can look up columns by heading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Calrevel.Vallara.ImportExport;
using Calrevel.Vallara.ImportExport.Sources;
using CsvHelper;
using Xunit;

namespace Calrevel.Tests
{
    public class ImportExportTests
    {
        /// <summary>Parses written CSV bytes into its header row and its data rows.</summary>
        static List<string[]> Rows(byte[] bytes)
        {
            var rows = new List<string[]>();
            // The byte order mark is stripped first; otherwise the first heading would carry it
            // and no longer match.
            using (var parser = new CsvParser(new StringReader(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'))))
            {
                string[] row;
                while ((row = parser.Read()) != null) rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Expects exactly one heading row and one data row, and maps each heading to the cell
        /// below it.
        /// </summary>
        static Dictionary<string, string> Record(byte[] bytes)
        {
            var rows = Rows(bytes);
            Assert.Equal(2, rows.Count);
            var record = new Dictionary<string, string>();
            for (int i = 0; i < rows[0].Length; i++) record[rows[0][i]] = rows[1][i];
            return record;
        }

        /// <summary>
        /// Every template starts with the base columns and ends with the titling columns, with its
        /// own columns in between. The default strings hold the matching parts of the default row.
        /// </summary>
        const string BaseHeader = "Id,ToDelete,Name,Title,Default Treatment,Group,Thumb Refresh Rate,Active Directory Groups";
        const string TitleHeader = "Override Titling,Visibility,Titles On,Is Font Family Overridden,Font Family,Is Font Size Overridden,Font Size,Is Font Color Overridden,Font Color,Is Bold Overridden,Is Bold,Is Italic Overridden,Is Italic,Is Underline Overridden,Is Underlined,Is Background Overridden,Font Background,Is Font Stroke Overridden,Stroke Color,Is Stroke Size Overridden,Stroke Thickness,Is H-Alignment Overridden,Horizontal Alignment,Is V-Alignment Overridden,Vertical Alignment";
        const string BaseDefaults = ",False,,,,Root,Normal,";
        const string TitleDefaults = "False,True,True,False,Arial,False,20,False,#FFFFFF,False,False,False,False,False,False,False,#000000,False,#000000,False,1,False,Left,False,Above";

        [Fact]
        public void BlankTemplatesWriteHeadersAndOneDefaultRow()
        {
            // Each key holds a template's own headings and its default row, separated by |, and
            // the value holds that template's written bytes.
            var expected = new Dictionary<string, byte[]>
            {
                ["Override Default Bitrate,Default Bitrate,Website Url,Override Default Command,Allow Interaction,Manned|False,4000,,False,False,False"] = WriteCsv.WriteCsvHeadersToMemory<BulkTemplateApp, BulkTemplateAppMap>(),
                ["Override Default Bitrate,Default Bitrate,Phoenix Node,Input,Allow Interaction,Audio Allowed,Manned|False,4000,,,False,False,False"] = WriteCsv.WriteCsvHeadersToMemory<BulkTemplateDvi, BulkTemplateDviMap>(),
                ["Override Default Bitrate,Default Bitrate,User Name,Password,Source Address,Port,Allow Interaction,Manned|False,4000,,,,0,False,False"] = WriteCsv.WriteCsvHeadersToMemory<BulkTemplateRemote, BulkTemplateRemoteMap>(),
                ["Protocol Type,Source Address,Port,Video File Name,Keep Alive,Use Anonymous Authentication,User Name,Password,Force Unicast,Audio Allowed,Onvif,OnvifAddress|RTSP,,0,,30,True,,,False,False,False,"] = WriteCsv.WriteCsvHeadersToMemory<BulkTemplateRtsp, BulkTemplateRtspMap>(),
                ["Override Default Bitrate,Default Bitrate,Password,Display Index,Source Address,Port,Allow Interaction,Manned|False,4000,,0,,0,False,False"] = WriteCsv.WriteCsvHeadersToMemory<BulkTemplateVnc, BulkTemplateVncMap>(),
            };
            foreach (var pair in expected)
            {
                var parts = pair.Key.Split('|');
                // Both line-ending forms are split and empty entries dropped, so a trailing
                // newline does not count as a third line.
                var lines = Encoding.UTF8.GetString(pair.Value).TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, lines.Length);
                Assert.Equal(BaseHeader + "," + parts[0] + "," + TitleHeader, lines[0]);
                Assert.Equal(BaseDefaults + "," + parts[1] + "," + TitleDefaults, lines[1]);
            }
        }

        /// <summary>
        /// Nearly every field gets a distinct value, so each exported column can be traced back to
        /// the field it came from.
        /// </summary>
        static BulkSource FilledSource()
        {
            var s = new BulkSource
            {
                ID = 7, Name = "Cam", TitleText = "Lobby", TreatmentName = "Full", GroupHierarchy = "Root/East",
                ThumbnailRefresh = 3, DirectoryServiceGroups = new List<string> { "Ops", "Admins" },
                OverrideDefaultBitrate = true, Bitrate = 2500, ApplicationCommand = "http://example.invalid/",
                IsCommandLineOverridden = true, HasReachBack = true, IsManned = true, VallaraEncoderName = "Node1",
                ChannelIndexLabel = "B", HasAudio = true, RdpPassword = "rdp", UserName = "user", Address = "10.0.0.5",
                Port = 554, VideoFileName = "v.mp4", KeepAliveInterval = 45, RtspPassword = "secret", RtspUserName = "admin",
                isAnonymousLogin = false, isForcedUnicast = true, ProtocolName = "RTSPT", Onvif = true, OnvifAddress = "onvif",
                DisplayIndex = 2, VncPassword = "vnc",
            };
            s.TitlingOverrides.HPosition = TitleHPosition.Right;
            s.TitlingOverrides.VPosition = TitleVPosition.Bottom;
            s.TitlingOverrides.IsBold = true;
            return s;
        }

        [Fact]
        public void ExportWritesSourceValuesUnderTheirHeadings()
        {
            var s = FilledSource();
            var app = Record(WriteCsv.WriteCsvRecordsToMemory<BulkTemplateApp, BulkTemplateAppMap>(new[] { new BulkTemplateApp(s) }));
            Assert.Equal("7", app["Id"]);
            Assert.Equal("Cam", app["Name"]);
            Assert.Equal("Root/East", app["Group"]);
            // A ThumbnailRefresh of 3 is written as its description "More Frequently", not as the
            // number.
            Assert.Equal("More Frequently", app["Thumb Refresh Rate"]);
            // Directory groups are joined with a comma and a space.
            Assert.Equal("Ops, Admins", app["Active Directory Groups"]);
            Assert.Equal("http://example.invalid/", app["Website Url"]);
            Assert.Equal("2500", app["Default Bitrate"]);
            Assert.Equal("True", app["Override Default Command"]);
            Assert.Equal("Right", app["Horizontal Alignment"]);
            Assert.Equal("Bottom", app["Vertical Alignment"]);
            Assert.Equal("True", app["Is Bold"]);

            var dvi = Record(WriteCsv.WriteCsvRecordsToMemory<BulkTemplateDvi, BulkTemplateDviMap>(new[] { new BulkTemplateDvi(s) }));
            Assert.Equal("Node1", dvi["Phoenix Node"]);
            Assert.Equal("B", dvi["Input"]);
            Assert.Equal("True", dvi["Audio Allowed"]);

            var remote = Record(WriteCsv.WriteCsvRecordsToMemory<BulkTemplateRemote, BulkTemplateRemoteMap>(new[] { new BulkTemplateRemote(s) }));
            Assert.Equal("rdp", remote["Password"]);
            Assert.Equal("user", remote["User Name"]);
            Assert.Equal("10.0.0.5", remote["Source Address"]);

            var rtsp = Record(WriteCsv.WriteCsvRecordsToMemory<BulkTemplateRtsp, BulkTemplateRtspMap>(new[] { new BulkTemplateRtsp(s) }));
            // The RTSP export leaves the user name and password cells empty, even though the
            // source sets both values.
            Assert.Equal("", rtsp["User Name"]);
            Assert.Equal("", rtsp["Password"]);
            Assert.Equal("RTSPT", rtsp["Protocol Type"]);
            Assert.Equal("554", rtsp["Port"]);
            Assert.Equal("45", rtsp["Keep Alive"]);
            // isAnonymousLogin false comes out as "False".
            Assert.Equal("False", rtsp["Use Anonymous Authentication"]);
            Assert.Equal("onvif", rtsp["OnvifAddress"]);

            var vnc = Record(WriteCsv.WriteCsvRecordsToMemory<BulkTemplateVnc, BulkTemplateVncMap>(new[] { new BulkTemplateVnc(s) }));
            Assert.Equal("vnc", vnc["Password"]);
            Assert.Equal("2", vnc["Display Index"]);
        }

        [Fact]
        public void ThumbnailRefreshWithNoMemberFailsTheExport()
        {
            var s = FilledSource();
            s.ThumbnailRefresh = 9;
            // 9 has no member in the refresh enum, so constructing the base template throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new BulkTemplateBase(s));
        }

        [Fact]
        public void TitlingConvertsBackWithUnknownPositionsFallingBack()
        {
            var title = new BulkTemplateTitleInfo(FilledSource().TitlingOverrides);
            var back = title.ConvertToTitlingOverrides();
            Assert.Equal(TitleHPosition.Right, back.HPosition);
            Assert.Equal(TitleVPosition.Bottom, back.VPosition);
            Assert.True(back.IsBold);
            // FontFamily is not set on the source, so it comes back as Arial, the value in the
            // default row.
            Assert.Equal("Arial", back.FontFamily);

            // "center" matches no horizontal position here, so HPosition falls back to Left. A
            // null vertical alignment falls back to Top.
            title.HorizontalAlignment = "center";
            title.VerticalAlignment = null;
            back = title.ConvertToTitlingOverrides();
            Assert.Equal(TitleHPosition.Left, back.HPosition);
            Assert.Equal(TitleVPosition.Top, back.VPosition);
        }

        [Fact]
        public void ParseIntoEnumTakesNumberDescriptionOrName()
        {
            // A number, a description or a member name is accepted. For example, "1" gives
            // LessFrequently and "More Frequently" gives MoreFrequently.
            Assert.Equal(ThumbRefreshRateEnum.LessFrequently, "1".ParseIntoEnum<ThumbRefreshRateEnum>());
            Assert.Equal(ThumbRefreshRateEnum.MoreFrequently, "More Frequently".ParseIntoEnum<ThumbRefreshRateEnum>());
            Assert.Equal(TitleVPosition.Middle, "Middle".ParseIntoEnum<TitleVPosition>());
            // The name "MoreFrequently" is rejected where the member has the description "More
            // Frequently". "42" is rejected because it matches no member.
            Assert.Throws<ArgumentException>(() => "MoreFrequently".ParseIntoEnum<ThumbRefreshRateEnum>());
            Assert.Throws<ArgumentException>(() => "42".ParseIntoEnum<ThumbRefreshRateEnum>());
        }
    }
}
