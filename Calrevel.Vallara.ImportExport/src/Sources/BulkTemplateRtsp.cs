/*
 * Maps one CSV row of the Rtsp template. BulkTemplateRtspMap names the columns and their
 * empty-field defaults, and inlines the shared and title columns through BulkTemplateBaseMap and
 * BulkTemplateTitleInfoMap. BulkTemplateRtsp holds the row, built either by its parameterless
 * constructor or from a BulkSource. Unlike the other templates here, it has no bitrate or Manned
 * column and adds protocol, stream, authentication and Onvif settings.
 */
using System;
using CsvHelper.Configuration;

namespace Calrevel.Vallara.ImportExport.Sources
{
    public sealed class BulkTemplateRtspMap : ClassMap<BulkTemplateRtsp>
    {
        public BulkTemplateRtspMap()
        {
            References<BulkTemplateBaseMap>(x => x.Base);
            // An empty Protocol Type column reads as "RTSP", the same value the parameterless
            // constructor and BulkSource use.
            Map(x => x.ProtocolType).Name("Protocol Type").Default("RTSP");
            Map(x => x.SourceAddress).Name("Source Address");
            Map(x => x.Port).Default(-1);
            Map(x => x.VideoFileName).Name("Video File Name");
            Map(x => x.KeepAlive).Name("Keep Alive").Default(30);
            Map(x => x.UseAnonymousAuthentication).Name("Use Anonymous Authentication").Default(true);
            Map(x => x.UserName).Name("User Name");
            Map(x => x.Password);
            Map(x => x.ForceUnicast).Name("Force Unicast").Default(false);
            Map(x => x.AudioAllowed).Name("Audio Allowed").Default(false);
            Map(x => x.Onvif).Name("Onvif").Default(false);
            // With no Name call the header is the property name, OnvifAddress, and an empty field
            // gets no default.
            Map(x => x.OnvifAddress);
            References<BulkTemplateTitleInfoMap>(x => x.Title);
        }
    }
    
    public class BulkTemplateRtsp
    {
        public BulkTemplateBase Base { get; set; }

        public string ProtocolType { get; set; }

        public string SourceAddress { get; set; }

        public int Port { get; set; }

        public string VideoFileName { get; set; }

        public int KeepAlive { get; set; }

        public bool UseAnonymousAuthentication { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string OnvifAddress { get; set; }

        public bool ForceUnicast { get; set; }

        public bool AudioAllowed { get; set; }

        public bool Onvif { get; set; }

        public BulkTemplateTitleInfo Title { get; set; }

        public BulkTemplateRtsp()
        {
            Base = new BulkTemplateBase();
            Title = new BulkTemplateTitleInfo();
            // These match the map's defaults for Protocol Type, Keep Alive and Use Anonymous
            // Authentication, so a row built here agrees with one read from empty columns.
            ProtocolType = "RTSP";
            KeepAlive = 30;
            UseAnonymousAuthentication = true;
        }

        public BulkTemplateRtsp(BulkSource s)
        {
            Base = new BulkTemplateBase(s);
            ProtocolType = s.ProtocolName;
            // User Name and Password are written as empty strings rather than copied from the
            // source's RtspUserName and RtspPassword.
            UserName = string.Empty;
            Password = string.Empty;
            SourceAddress = s.Address;
            Port = s.Port;
            VideoFileName = s.VideoFileName;
            KeepAlive = s.KeepAliveInterval;
            // BulkSource defaults isAnonymousLogin to true and KeepAliveInterval to 30, the same
            // values as the map's defaults.
            UseAnonymousAuthentication = s.isAnonymousLogin;
            ForceUnicast = s.isForcedUnicast;
            AudioAllowed = s.HasAudio;
            Onvif = s.Onvif;
            OnvifAddress = s.OnvifAddress;
            Title = new BulkTemplateTitleInfo(s.TitlingOverrides);
        }
    }
}
