/*
 * Holds every setting of one source as a single flat record, with defaults set in the constructor
 * and titling overrides as a nested BulkSourceTitleInfo. Each template class in the Sources
 * namespace takes a BulkSource in a constructor and copies the subset of fields its CSV columns
 * need. Each of those constructors also passes TitlingOverrides on to BulkTemplateTitleInfo.
 * Several fields, such as Bitrate, HasReachBack, IsManned, Address and Port, are read by more than
 * one template, so a change to one of them reaches every template that copies it.
 */
using System.Collections.Generic;

namespace Calrevel.Vallara.ImportExport
{
    public class BulkSource
    {
        #region Public properties

        public int ID { get; set; }
        public string Name { get; set; }
        public string TitleText { get; set; }
        public string TreatmentName { get; set; }
        public string GroupHierarchy { get; set; }
        /// <summary>
        /// BulkTemplateBase turns this value into decimal text and resolves it with
        /// ParseIntoEnum&lt;ThumbRefreshRateEnum&gt;, so it has to resolve to a member there; the
        /// constructor leaves it at 0.
        /// </summary>
        public int ThumbnailRefresh { get; set; }
        /// <summary>
        /// BulkTemplateBase joins this list with ", " into the Active Directory Groups column, so
        /// it must not be null when a template is built; the constructor gives it an empty list.
        /// </summary>
        public List<string> DirectoryServiceGroups { get; set; }
        public bool OverrideDefaultBitrate { get; set; }
        public int? Bitrate { get; set; }
        public string ApplicationCommand { get; set; }
        public bool IsCommandLineOverridden { get; set; }
        public bool HasReachBack { get; set; }
        public bool IsManned { get; set; }
        public string VallaraEncoderName { get; set; }
        public string ChannelIndexLabel { get; set; }
        public bool HasAudio { get; set; }

        public bool HasRTPPacketMTUOverride { get; set; }
        public int RTPPacketMTUOverride { get; set; }
        public string RdpPassword { get; set; }
        public string UserName { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string VideoFileName { get; set; }
        public int KeepAliveInterval { get; set; }
        public string RtspPassword { get; set; }
        public string RtspUserName { get; set; }
        public bool isAnonymousLogin { get; set; }
        public bool isForcedUnicast { get; set; }
        public string ProtocolName { get; set; }
        public bool Onvif { get; set; }
        public string OnvifAddress { get; set; }

        public int DisplayIndex { get; set; }
        public string VncPassword { get; set; }

        public BulkSourceTitleInfo TitlingOverrides { get; set; }
        #endregion

        #region constructors
        public BulkSource()
        {
            // -1 is also the value the CSV map gives Id when that column is empty. Properties not
            // assigned here, such as GroupHierarchy, ChannelIndexLabel, Port, ThumbnailRefresh and
            // DisplayIndex, keep their type defaults of null or 0.
            ID = -1;
            Name = string.Empty;
            TitleText = string.Empty;
            Address = "0.0.0.0";
            VideoFileName = string.Empty;
            RtspPassword = string.Empty;
            RtspUserName = string.Empty;
            RdpPassword = string.Empty;
            isAnonymousLogin = true;
            isForcedUnicast = false;
            UserName = string.Empty;
            VallaraEncoderName = string.Empty;
            VncPassword = string.Empty;
            KeepAliveInterval = 30;
            TreatmentName = string.Empty;
            ApplicationCommand = string.Empty;
            // 4000 matches the Default Bitrate that the templates' parameterless constructors and
            // CSV maps use.
            Bitrate = 4000;
            ProtocolName = "RTSP";
            DirectoryServiceGroups = new List<string>();
            Onvif = false;
            OnvifAddress = string.Empty;
            HasRTPPacketMTUOverride = false;
            RTPPacketMTUOverride = 1410;
            TitlingOverrides = new BulkSourceTitleInfo();
        }
        #endregion
    }

    /// <summary>
    /// Holds title settings, most of them as a pair such as IsBoldOverridden with IsBold; each
    /// template passes its source's instance to BulkTemplateTitleInfo's constructor.
    /// </summary>
    public class BulkSourceTitleInfo
    {
        public bool AreOverridesEnabled { get; set; }

        public bool IsEnabledOverridden { get; set; }
        public bool IsEnabled { get; set; }

        public bool IsHPositionOverridden { get; set; }
        public TitleHPosition HPosition { get; set; }

        public bool IsVPositionOverridden { get; set; }
        public TitleVPosition VPosition { get; set; }

        public bool IsFontSizeOverridden { get; set; }
        public double FontSize { get; set; }

        public bool IsFontFamilyOverridden { get; set; }
        public string FontFamily { get; set; }

        public bool IsBoldOverridden { get; set; }
        public bool IsBold { get; set; }

        public bool IsItalicOverridden { get; set; }
        public bool IsItalic { get; set; }

        public bool IsUnderlineOverridden { get; set; }
        public bool IsUnderlined { get; set; }

        public bool IsForegroundOverridden { get; set; }
        public string Foreground { get; set; }

        public bool IsBackgroundOverridden { get; set; }
        public string Background { get; set; }

        public bool IsFontStrokeOverridden { get; set; }
        public string FontStroke { get; set; }

        public bool IsStrokeSizeOverridden { get; set; }
        public float StrokeSize { get; set; }

        public BulkSourceTitleInfo()
        {
            // Font size 20, Arial, white text on black with a black stroke, and both IsEnabled and
            // IsEnabledOverridden true; every other flag is false and StrokeSize is 0.
            FontSize = 20;
            FontFamily = "Arial";
            Foreground = "#FFFFFF";
            Background = "#000000";
            FontStroke = "#000000";
            IsEnabled = IsEnabledOverridden = true;
        }

        public BulkSourceTitleInfo(BulkSourceTitleInfo t)
        {
            // Copies the font family, size, bold, italic and underline values with their flags,
            // plus the background, stroke, stroke size and position flags. The parameterless
            // defaults do not run here, so unassigned properties such as Foreground, Background,
            // FontStroke, IsEnabled and AreOverridesEnabled keep null, 0 or false.
            IsFontFamilyOverridden = t.IsFontFamilyOverridden;
            FontFamily = t.FontFamily;
            IsFontSizeOverridden = t.IsFontSizeOverridden;
            FontSize = t.FontSize;
            IsBoldOverridden = t.IsBoldOverridden;
            IsBold = t.IsBold;
            IsItalicOverridden = t.IsItalicOverridden;
            IsItalic = t.IsItalic;
            IsUnderlineOverridden = t.IsUnderlineOverridden;
            IsUnderlined = t.IsUnderlined;
            IsBackgroundOverridden = t.IsBackgroundOverridden;
            IsFontStrokeOverridden = t.IsFontStrokeOverridden;
            IsStrokeSizeOverridden = t.IsStrokeSizeOverridden;
            IsHPositionOverridden = t.IsHPositionOverridden;
            IsVPositionOverridden = t.IsVPositionOverridden;
        }
    }
}
