/*
 * Turns a requested video raster into a full set of display timings, following the CVT 1.1
 * formulas named in calculate. There are five inputs: HActive, VActive, FrameRate, Interlaced and
 * UseReducedBlanking. When one of them actually changes, its setter raises PropertyChanged and
 * then calls calculate. calculate derives porches, sync widths, totals, polarities and the actual
 * pixel, line and refresh rates, and writes them through public setters that raise their own
 * change events. The CopyTo and To* methods call calculate again and then copy the results into
 * input configs, output configs or an EDID detailed timing block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Calrevel.Common
{
    /// <summary>
    /// Represents the format of a VESA video stream.
    /// </summary>
    [global::System.Serializable]
    public class VesaFormat : INotifyPropertyChanged
    {
        #region Public Read/Write Properties

        /// <summary>
        /// The field defaults give 1920x1080, 59.94, progressive, with normal blanking. The
        /// constructor calls calculate because these initializers bypass the setters.
        /// </summary>
        private int hActive = 1920;

        /// <summary>
        /// Gets or sets the horizontal active pixels.
        /// </summary>
        /// <value>The horizontal active pixels.</value>
        public int HActive
        {
            get { return hActive; }
            set
            {
                // The check means that assigning the same value raises no event and does no
                // recalculation. The input's own event fires before calculate updates the outputs
                // that depend on it.
                if (hActive != value)
                {
                    hActive = value;
                    OnPropertyChanged("HActive");
                    calculate();
                }
            }
        }
        private int vActive = 1080;

        /// <summary>
        /// Gets or sets the vertical active pixels.
        /// </summary>
        /// <value>The vertical active pixels.</value>
        public int VActive
        {
            get { return vActive; }
            set
            {
                if (vActive != value)
                {
                    vActive = value;
                    OnPropertyChanged("VActive");
                    calculate();
                }
            }
        }

        private float frameRate = 59.94f;

        /// <summary>
        /// Gets or sets the frame rate.
        /// </summary>
        /// <value>The frame rate.</value>
        public float FrameRate
        {
            get { return frameRate; }
            set
            {
                if (frameRate != value)
                {
                    frameRate = value;
                    OnPropertyChanged("FrameRate");
                    calculate();
                }
            }
        }
        private bool interlaced;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="VesaFormat"/> is interlaced.
        /// </summary>
        /// <value><c>true</c> if interlaced; otherwise, <c>false</c>.</value>
        public bool Interlaced
        {
            get { return interlaced; }
            set
            {
                if (interlaced != value)
                {
                    interlaced = value;
                    OnPropertyChanged("Interlaced");
                    calculate();
                }
            }
        }
        private bool useReducedBlanking;

        /// <summary>
        /// Gets or sets a value indicating whether to use reduced blanking.
        /// </summary>
        /// <value><c>true</c> if [use reduced blanking]; otherwise, <c>false</c>.</value>
        public bool UseReducedBlanking
        {
            get { return useReducedBlanking; }
            set
            {
                if (useReducedBlanking != value)
                {
                    useReducedBlanking = value;
                    OnPropertyChanged("UseReducedBlanking");
                    calculate();
                }
            }
        }
        /// <summary>
        /// This is derived from ToString, so it raises no change event of its own when the raster
        /// or rate changes.
        /// </summary>
        public string Name
        {
            get { return this.ToString(); }
        }
        #endregion

        #region Calculated Properties
        /// <summary>
        /// The setters in this region and the Output region are public, but calculate overwrites
        /// them whenever an input changes or a CopyTo runs. Each one notifies only when the stored
        /// value actually differs.
        /// </summary>
        private float aspectRatio;

        /// <summary>
        /// Gets the aspect ratio.
        /// </summary>
        /// <value>The aspect ratio.</value>
        public float AspectRatio
        {
            get { return aspectRatio; }
            set
            {
                if (aspectRatio != value)
                {
                    aspectRatio = value;
                    OnPropertyChanged("AspectRatio");
                }
            }
        }
        private float actualRefreshRate;

        /// <summary>
        /// Gets the actual refresh rate.
        /// </summary>
        /// <value>The actual refresh rate.</value>
        public float ActualRefreshRate
        {
            get { return actualRefreshRate; }
            set
            {
                if (actualRefreshRate != value)
                {
                    actualRefreshRate = value;
                    OnPropertyChanged("ActualRefreshRate");
                }
            }
        }
        private float actualPixelFrequency;

        /// <summary>
        /// Gets the actual pixel frequency in MHz
        /// </summary>
        /// <value>The actual pixel frequency in MHz.</value>
        public float ActualPixelFrequency
        {
            get { return actualPixelFrequency; }
            set
            {
                if (actualPixelFrequency != value)
                {
                    actualPixelFrequency = value;
                    OnPropertyChanged("ActualPixelFrequency");
                }
            }
        }
        private float actualHFrequency;

        /// <summary>
        /// Gets the actual horizontal frequency in kHz.
        /// </summary>
        /// <value>The actual H frequency.</value>
        public float ActualHFrequency
        {
            get { return actualHFrequency; }
            set
            {
                if (actualHFrequency != value)
                {
                    actualHFrequency = value;
                    OnPropertyChanged("ActualHFrequency");
                }
            }
        }
        #endregion

        #region Output

        /// <summary>
        /// The horizontal outputs are whole pixels and the vertical outputs are lines. calculate
        /// works in float and truncates with (int) casts when it stores them.
        /// </summary>
        private int hTotal;

        public int HTotal
        {
            get { return hTotal; }
            set
            {
                if (hTotal != value)
                {
                    hTotal = value;
                    OnPropertyChanged("HTotal");
                }
            }
        }
        private int hBlanking;

        public int HBlanking
        {
            get { return hBlanking; }
            set
            {
                if (hBlanking != value)
                {
                    hBlanking = value;
                    OnPropertyChanged("HBlanking");
                }
            }
        }

        private int hFrontPorch;

        public int HFrontPorch
        {
            get { return hFrontPorch; }
            set
            {
                if (hFrontPorch != value)
                {
                    hFrontPorch = value;
                    OnPropertyChanged("HFrontPorch");
                }
            }
        }

        private int hBackPorch;

        public int HBackPorch
        {
            get { return hBackPorch; }
            set
            {
                if (hBackPorch != value)
                {
                    hBackPorch = value;
                    OnPropertyChanged("HBackPorch");
                }
            }
        }

        private int hSyncWidth;

        public int HSyncWidth
        {
            get { return hSyncWidth; }
            set
            {
                if (hSyncWidth != value)
                {
                    hSyncWidth = value;
                    OnPropertyChanged("HSyncWidth");
                }
            }
        }
        private SyncPolarity hSyncPolarity;

        public SyncPolarity HSyncPolarity
        {
            get { return hSyncPolarity; }
            set
            {
                if (hSyncPolarity != value)
                {
                    hSyncPolarity = value;
                    OnPropertyChanged("HSyncPolarity");
                }
            }
        }

        private int vTotal;

        public int VTotal
        {
            get { return vTotal; }
            set
            {
                if (vTotal != value)
                {
                    vTotal = value;
                    OnPropertyChanged("VTotal");
                }
            }
        }
        private int vBlanking;

        public int VBlanking
        {
            get { return vBlanking; }
            set
            {
                if (vBlanking != value)
                {
                    vBlanking = value;
                    OnPropertyChanged("VBlanking");
                }
            }
        }
        /// <summary>
        /// The vertical porches and sync width are kept as float, but calculate only ever stores
        /// whole-line values in them.
        /// </summary>
        private float vFrontPorch;

        public float VFrontPorch
        {
            get { return vFrontPorch; }
            set
            {
                if (vFrontPorch != value)
                {
                    vFrontPorch = value;
                    OnPropertyChanged("VFrontPorch");
                }
            }
        }

        private float vSyncWidth;

        public float VSyncWidth
        {
            get { return vSyncWidth; }
            set
            {
                if (vSyncWidth != value)
                {
                    vSyncWidth = value;
                    OnPropertyChanged("VSyncWidth");
                }
            }
        }

        private float vBackPorch;

        public float VBackPorch
        {
            get { return vBackPorch; }
            set
            {
                if (vBackPorch != value)
                {
                    vBackPorch = value;
                    OnPropertyChanged("VBackPorch");
                }
            }
        }
        private SyncPolarity vSyncPolarity;

        public SyncPolarity VSyncPolarity
        {
            get { return vSyncPolarity; }
            set
            {
                if (vSyncPolarity != value)
                {
                    vSyncPolarity = value;
                    OnPropertyChanged("VSyncPolarity");
                }
            }
        }
        #endregion

        public VesaFormat()
        {
            //Default to 1080p @ 59.94 Hz
            this.calculate();
        }

        #region Calculations

        /// <summary>
        /// Calculates this instance.
        /// </summary>
        protected void calculate()
        {
            #region CVT v 1.1

            // The names and values follow CVT 1.1. The 550 and 460 figures are treated as
            // microseconds: they are divided by 1000000 or set against 1000000/VerticalFreq.
            const float CVT_MIN_V_PORCH_RND = 3.0f;
            const float CVT_MIN_VSYNC_BP = 550.0f;
            const float CVT_H_SYNC_PERCENT = 8.0f;
            const int RB_V_FPORCH = 3;
            const float RB_MIN_V_BPORCH = 6.0f;
            const float RB_H_BLANK = 160.0f;
            const float RB_H_SYNC = 32.0f;
            const float RB_H_BURST = 0.25f;
            const float MAX_MIN_HZ_PERIOD = 0.5f;

            float CVT_MIN_VSYNC_BP_RB = 460.0f;
            const float CVT_C = 40.0f;
            const float CVT_J = 20.0f;
            const float CVT_K = 128.0f;
            const float CVT_M = 600.0f;

            // The division is done in float, so a VActive of zero does not throw here.
            float horizontalAspectRatio = (float)this.HActive / (float)this.VActive;

            // Tune the vertical sync and the 
            // default number of Vsync lines back porch 
            float vsyncWidth = findVSyncWidth(horizontalAspectRatio);
            // findVSyncWidth already returns whole numbers, so the truncation leaves the value
            // unchanged. For 16:9 it is 5.
            float MIN_V_SYNC_BP_INT = (float)(Math.Truncate(vsyncWidth));
            float MIN_V_PORCH_INT = (float)(Math.Truncate(CVT_MIN_V_PORCH_RND));
            // This is 0.5 with reduced blanking and 0 otherwise. It is added straight into the
            // line counts below, which is why the reduced-blanking totals can end in .5 before
            // they are cast.
            float IP_5Percent = (UseReducedBlanking == true ? MAX_MIN_HZ_PERIOD : 0);

            //
            //  Calculate Horizontal and Vertical Blanking Timings
            //
            float HBlank_percent = (CVT_C - CVT_J) * CVT_K / 256 + CVT_J;
            // With the constants as set, HBlank_percent is 30 and HBlank is 300. The duty cycle
            // used below is therefore 30 - 300 * HPeriod / 1000.
            float HBlank = CVT_K / 256 * CVT_M;
            //Calculated values before VTotal
            float V_LINES = VActive;
            // For interlaced output the timing is computed per field, so 1080 active lines become
            // 540.
            float VLINES = (float)(Interlaced == true ? Math.Truncate(V_LINES / 2) : Math.Truncate(V_LINES));

            int Cell_Granularity = 8;
            int PIXEL_Clock = HActive;
            // Integer division rounds HActive down to a multiple of the 8-pixel cell. For example,
            // 1366 becomes 1360, while 1920 stays 1920.
            int CLOCKS_PER_LINE = (int)(PIXEL_Clock / Cell_Granularity) * Cell_Granularity;
            float LeftMargin = 0;
            float RightMargin = 0;
            float TopMargin = 0;
            float BottomMargin = 0;
            // All four margins are zero, so this is simply the cell-rounded active width in
            // pixels.
            float HPeriod_Estimate = (CLOCKS_PER_LINE + LeftMargin + RightMargin);

            // Evaluate the horizontal blanking duty cycle value
            // Calculate the Horizontal Frequency
            // Round off to kHz resolution

            float CVT_new_refresh = findCvtRefreshRate(FrameRate);
            // Fields come twice per frame when interlaced, so the per-field frequency is doubled.
            float VerticalFreq = Interlaced == true ? CVT_new_refresh * 2 : CVT_new_refresh;
            // This is the line period in microseconds. With normal blanking at 1080p and a CVT
            // rate of 60, it is (1/60 - 0.00055) / (1080 + 3) * 1000000, which is about 14.8815.
            // With reduced blanking at 1080p60, it is (16666.67 - 460) / 1080, which is about
            // 15.0062.
            float HPeriod = UseReducedBlanking == true ? ((1000000 / VerticalFreq) - CVT_MIN_VSYNC_BP_RB) / (VLINES + TopMargin + BottomMargin) :
                ((1.0f / VerticalFreq) - (CVT_MIN_VSYNC_BP / 1000000)) / (VLINES + (2 * TopMargin) + MIN_V_PORCH_INT + IP_5Percent) * 1000000;

            // For the normal-blanking 1080p case, this gives 30 - 300 * 14.8815 / 1000, which is
            // about 25.536 percent.
            float HBlank_Duty_Cycle = HBlank_percent - HBlank * HPeriod / 1000;
            // Under normal blanking, the duty cycle is floored at 20 percent and the blank is
            // truncated to a multiple of 16 pixels (2 * cell). For 1080p this is trunc(1920 *
            // 25.536 / 74.464 / 16) * 16, which is 41 * 16 = 656. Reduced blanking always uses
            // 160.
            float hBlank = UseReducedBlanking == true ? RB_H_BLANK : HBlank_Duty_Cycle < CVT_J ? (float)(Math.Truncate(HPeriod_Estimate * CVT_J / (100 - CVT_J) / (2 * Cell_Granularity))) * (2 * Cell_Granularity) :
                (float)(Math.Truncate(HPeriod_Estimate * HBlank_Duty_Cycle / (100 - HBlank_Duty_Cycle) / (2 * Cell_Granularity))) * (2 * Cell_Granularity);
            // The result is 1920 + 656 = 2576 with normal blanking, or 1920 + 160 = 2080 with
            // reduced blanking.
            float HTotal = UseReducedBlanking == true ? RB_H_BLANK + HPeriod_Estimate : HPeriod_Estimate + hBlank;

            //
            //  Calculate Horizontal and Vertical Sync
            //
            float HSync_Estimate = (float)Math.Truncate(CVT_MIN_VSYNC_BP_RB / HPeriod) + 1;
            // This adds 3 front-porch lines, the sync width and 6 back-porch lines; for 16:9 that
            // is 14. VSYNCBACK_Estimate takes the larger of this and HSync_Estimate. At 1080p with
            // reduced blanking, HSync_Estimate is trunc(460 / 15.0062) + 1 = 31, so 31 is used.
            float VSyncBackTemp = RB_V_FPORCH + MIN_V_SYNC_BP_INT + RB_MIN_V_BPORCH;
            float VSYNCBACK_Estimate = Math.Max(VSyncBackTemp, HSync_Estimate);
            // For normal-blanking 1080p this is trunc(550 / 14.8815) + 1 = 37. The next line then
            // keeps 37, because it is larger than 5 + 6.
            float HSYNCBACK_Estimate = (float)(Math.Truncate(CVT_MIN_VSYNC_BP / HPeriod) + 1);
            float VSYNCBACK_Estimate_RB = Math.Max(HSYNCBACK_Estimate, vsyncWidth + RB_MIN_V_BPORCH);

            // Despite the name, this is the total line count per field. Normal 1080p gives 1080 +
            // 37 + 3 = 1120. Reduced blanking at 1080p gives 31 + 1080 + 0.5 = 1111.5.
            float VFPORCH_Estimate = UseReducedBlanking == true ? VSYNCBACK_Estimate + VLINES + TopMargin + BottomMargin + IP_5Percent
                : VLINES + TopMargin + BottomMargin + VSYNCBACK_Estimate_RB + IP_5Percent + MIN_V_PORCH_INT;

            // For interlaced output the per-field count is doubled to give the frame total. The
            // (int) cast when storing turns 1111.5 into 1111.
            float VTotal = (Interlaced == true ? 2 : 1) * VFPORCH_Estimate;

            //
            // Calculate Horizontal and Vertical Frontporch
            //

            float hBackPorch = hBlank / 2;
            // Under normal blanking, the sync is 8 percent of HTotal truncated to whole cells. For
            // 2576 that is trunc(206.08 / 8) * 8 = 200. The horizontal back porch is always half
            // the blank, so the front porch takes the remainder: 656 - 328 - 200 = 128, or 160 -
            // 80 - 32 = 48 with reduced blanking.
            float hSyncWidth = UseReducedBlanking == true ? RB_H_SYNC :
                (float)(Math.Truncate(CVT_H_SYNC_PERCENT / 100 * HTotal / Cell_Granularity)) * Cell_Granularity;
            float hFrontPorch = hBlank - hBackPorch - hSyncWidth;
            // Normal 1080p gives a vertical blank of 37 + 3 = 40 and a back porch of 40 - 3 - 5 =
            // 32. Reduced blanking at 1080p gives 31 and 31 - 3 - 5 = 23.
            float vBlank = UseReducedBlanking == true ? VSYNCBACK_Estimate : VSYNCBACK_Estimate_RB + MIN_V_PORCH_INT;
            float vFrontPorch = UseReducedBlanking == true ? RB_V_FPORCH : MIN_V_PORCH_INT;
            float vBackPorch = vBlank - vFrontPorch - (float)(Math.Truncate(vsyncWidth));

            // This is the reduced-blanking pixel clock in MHz, computed from rate * total lines *
            // total pixels and floored to 0.25 MHz. At 1080p60 that is 0.25 * trunc(138.715 /
            // 0.25), which is 138.5.
            float HPeriod_Calculated = RB_H_BURST * (float)(Math.Truncate(VerticalFreq * VFPORCH_Estimate * HTotal / 1000000 / RB_H_BURST));
            // Under normal blanking, the clock is HTotal divided by the microsecond line period,
            // floored to 0.25 MHz. For 1080p, 2576 / 14.8815 is about 173.1, which gives 173.0.
            float ActualPixelFrequency = UseReducedBlanking == true ? HPeriod_Calculated :
                RB_H_BURST * (float)(Math.Truncate(HTotal / HPeriod / RB_H_BURST));
            // Working from the floored clock, 1000 * 173 / 2576 gives about 67.16 kHz. Then 1000 *
            // 67.16 / 1120 gives about 59.96 Hz, so the actual rate differs from both the
            // requested 59.94 and the CVT base of 60.
            float ActualHFrequency = 1000 * ActualPixelFrequency / HTotal;
            float ActualRefreshRate = 1000 * ActualHFrequency / VFPORCH_Estimate;
            float ActualFieldRate = Interlaced == true ? (ActualRefreshRate / 2) : ActualRefreshRate;
            // Reduced blanking gives positive H and negative V sync; normal blanking gives the
            // opposite.
            SyncPolarity HPolarity = UseReducedBlanking == true ?
                SyncPolarity.Positive : SyncPolarity.Negative;
            SyncPolarity VPolarity = UseReducedBlanking == true ?
                SyncPolarity.Negative : SyncPolarity.Positive;
            #endregion

            // These assignments go through the property setters, so each output raises
            // PropertyChanged only if its stored value actually changed.
            this.AspectRatio = horizontalAspectRatio;
            this.ActualRefreshRate = ActualFieldRate;
            this.ActualPixelFrequency = ActualPixelFrequency;
            this.ActualHFrequency = ActualHFrequency;
            this.HTotal = (int)HTotal;
            this.HBlanking = (int)hBlank;
            this.HFrontPorch = (int)hFrontPorch;
            this.HSyncWidth = (int)hSyncWidth;
            this.HBackPorch = (int)hBackPorch;
            this.HSyncPolarity = HPolarity;

            this.VTotal = (int)VTotal;
            this.VBlanking = (int)vBlank;
            this.VFrontPorch = vFrontPorch;
            // The stored sync width is the truncated table value from findVSyncWidth, not a value
            // recomputed from the blanking.
            this.VSyncWidth = MIN_V_SYNC_BP_INT;
            this.VBackPorch = vBackPorch;
            this.VSyncPolarity = VPolarity;
        }

        /// <summary>
        /// The aspect ratio is truncated to thousandths before matching, so exact ratios such as
        /// 1920/1080 give 1777 and 1024/768 gives 1333. A raster like 1366x768 gives 1778 and falls
        /// to the default.
        /// </summary>
        private float findVSyncWidth(float aspectRatio)
        {
            int ar = (int)(aspectRatio * 1000f);
            switch (ar)
            {
                case 1333: //4:3
                    return 4;
                case 1777: //16:9
                    return 5;
                case 1600: //16:10
                    return 6;
                case 1250: //5:4
                    return 7;
                case 1666: //15:9
                    return 7;
                default:
                    // Any ratio that is not in the table, including those from a zero or
                    // mismatched VActive, gets 10 lines.
                    return 10;
            }
        }

        /// <summary>
        /// Matching uses exact float equality, so only values equal to these literals are
        /// recognised. Only 25 and 50 map to 50; everything else, for example 24 or 30, is
        /// calculated on a 60 Hz base.
        /// </summary>
        private float findCvtRefreshRate(float frameRate)
        {
            if (frameRate == 29.97f || frameRate == 59.94f || frameRate == 60)
            {
                return 60;
            }
            else if (frameRate == 25 || frameRate == 50)
            {
                return 50;
            }
            else
            {
                return 60;
            }
        }
        #endregion

        #region Additional Methods
        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="config">The config.</param>
        public void CopyTo(InputConfigBase config)
        {
            // A null config is ignored silently.
            if (config == null)
            {
                return;
            }
            // The timing is recalculated before copying so that the outputs match the current
            // inputs. HHoldOff is the sync plus back porch: 656 - 128 = 528 for normal 1080p.
            // VHoldOff is 40 - 3 = 37.
            this.calculate();
            //Horizontal
            config.HHoldOff = this.HBlanking - this.HFrontPorch;

            //Vertical
            config.VHoldOff = (int)Math.Round((double)(this.VBlanking - this.VFrontPorch));            
            // VerticalFreq receives the computed actual rate, not the requested FrameRate.
            config.HActive = this.HActive;
            config.HTotal = this.HTotal;
            config.Interlaced = this.Interlaced;
            config.VerticalFreq = this.ActualRefreshRate;
            config.SyncType = InputSyncType.AutoDetect;
            config.VActive = this.VActive;
            config.VTotal = this.VTotal;
            config.AspectRatio = (float)this.HActive / (float)this.VActive;
        }

        /// <summary>
        /// To the input config.
        /// </summary>
        /// <returns></returns>
        public InputConfigBase ToInputConfig()
        {
            // The new config is filled by the InputConfigBase overload of CopyTo, which also
            // recalculates.
            InputConfigBase input = new InputConfigBase();
            this.CopyTo(input);
            return input;
        }

        /// <summary>
        /// To the output config.
        /// </summary>
        /// <returns></returns>
        public CoreOutputConfigBase ToOutputConfig()
        {
            // The new config is filled by the CoreOutputConfigBase overload of CopyTo, which also
            // recalculates.
            CoreOutputConfigBase output = new CoreOutputConfigBase();
            this.CopyTo(output);
            return output;
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="config">The config.</param>
        public void CopyTo(CoreOutputConfigBase config)
        {
            if (config == null)
            {
                return;
            }

            // The timing is recalculated so that the polarities and porches read below are
            // current.
            this.calculate();
            config.HActive = this.HActive;
            config.HFrontPorch = this.HFrontPorch;
            config.HSyncWidth = this.HSyncWidth;
            config.HTotal = this.HTotal;

            config.IsInterlaced = this.Interlaced;
            // The rate enum comes from the requested FrameRate through the ranges in
            // calculateRate, not from ActualRefreshRate.
            config.RefreshRate = this.calculateRate(this.FrameRate);
            // The two polarities are combined into one enum. Normal blanking ends up as negHposV
            // and reduced blanking as posHnegV.
            if (this.HSyncPolarity == SyncPolarity.Positive &&
                this.VSyncPolarity == SyncPolarity.Positive)
            {
                config.SyncType = OutputSyncType.posHV;
            }
            else if (this.HSyncPolarity == SyncPolarity.Positive &&
                this.VSyncPolarity == SyncPolarity.Negative)
            {
                config.SyncType = OutputSyncType.posHnegV;
            }
            else if (this.HSyncPolarity == SyncPolarity.Negative &&
                this.VSyncPolarity == SyncPolarity.Positive)
            {
                config.SyncType = OutputSyncType.negHposV;
            }
            else
            {
                config.SyncType = OutputSyncType.negHV;
            }
            config.VActive = this.VActive;
            config.VFrontPorch = this.VFrontPorch;
            config.VSyncWidth = this.VSyncWidth;
            config.VTotal = this.VTotal;
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="edid">The edid.</param>
        public void CopyTo(EdidData edid)
        {
            // This writes into the first description block, at index 0.
            CopyTo(edid, 0);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="edid">The edid.</param>
        /// <param name="descriptionBlockIndex">Index of the description block.</param>
        public void CopyTo(EdidData edid, int descriptionBlockIndex)
        {
            // The returned config is discarded. The call is made so that calculate runs and the
            // properties read below are current.
            this.ToOutputConfig();

            // Borders, image size, serration and stereo are fixed to zero or off.
            // PixelClockFrequency truncates the MHz value, so 138.5 becomes 138, and the sync
            // width is rounded to whole lines.
            EdidData.EdidDetailedTimingDescription desc =
                new EdidData.EdidDetailedTimingDescription()
                {
                    HBorderSize = 0,
                    VBorderSize = 0,
                    HImageSizeInMM = 0,
                    VImageSizeInMM = 0,
                    Serrated = false,
                    StereoMode = EdidStereoMode.Off,
                    HActive = this.HActive,
                    HBlanking = this.HBlanking,
                    HorizontalPolarity = this.HSyncPolarity.ToEdidPolarity(),
                    Interlaced = this.Interlaced,
                    HSyncPulseWidth = this.HSyncWidth,
                    PixelClockFrequency = (int)this.ActualPixelFrequency,
                    VActive = this.VActive,
                    VBlanking = this.VBlanking,
                    VerticalPolarity = this.VSyncPolarity.ToEdidPolarity(),
                    VSyncPulseWidth = (int)Math.Round(this.VSyncWidth)
                    
                };

            // The block index is passed through unchanged to EdidData.
            edid.SetDescriptionBlock(desc, descriptionBlockIndex);
        }

        /// <summary>
        /// Bounds are exclusive and tested in ascending order, so a value lands on the first bound
        /// it is below: 29.97 gives FR_29_97, 30 gives FR_30, 50 gives FR_50, 59.94 gives FR_59_94,
        /// 60 gives FR_60, and 120 or more gives FR_120.
        /// </summary>
        private VerticalRefreshRate calculateRate(float vFreq)
        {
            // Anything below 24, including zero or negative values, falls into the lowest bucket.
            if (vFreq < 24)
            {
                return VerticalRefreshRate.FR_23_98;
            }
            else if (vFreq < 25)
            {
                return VerticalRefreshRate.FR_24;
            }
            else if (vFreq < 29)
            {
                return VerticalRefreshRate.FR_25;
            }
            else if (vFreq < 30)
            {
                return VerticalRefreshRate.FR_29_97;
            }
            else if (vFreq < 48)
            {
                return VerticalRefreshRate.FR_30;
            }
            else if (vFreq < 49)
            {
                return VerticalRefreshRate.FR_48;
            }
            else if (vFreq < 59)
            {
                return VerticalRefreshRate.FR_50;
            }
            else if (vFreq < 60)
            {
                return VerticalRefreshRate.FR_59_94;
            }
            else if (vFreq < 96)
            {
                return VerticalRefreshRate.FR_60;
            }
            else if (vFreq < 100)
            {
                return VerticalRefreshRate.FR_96;
            }
            else if (vFreq < 119)
            {
                return VerticalRefreshRate.FR_100;
            }
            else if (vFreq < 120)
            {
                return VerticalRefreshRate.FR_119;
            }
            else
            {
                return VerticalRefreshRate.FR_120;
            }
        }
        #endregion

        /// <summary>
        /// This produces the display form of Name, for example "1080p @ 59.94 hz". Rasters that are
        /// not matched use "WIDTHxHEIGHT".
        /// </summary>
        public override string ToString()
        {
            string raster;
            if (this.HActive == 1920 && this.VActive == 1080)
            {
                raster = this.Interlaced ? "1080i" : "1080p";
            }
            else if (this.HActive == 1280 && this.VActive == 720)
            {
                raster = this.Interlaced ? "720i" : "720p";
            }
            else if (this.HActive == 720 && this.VActive == 485)
            {
                raster = this.Interlaced ? "480i" : "480p";
            }
            else
            {
                raster = string.Format("{0}x{1}", this.HActive, this.VActive);
            }
            return string.Format("{0} @ {1} hz", raster, this.FrameRate);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The null check skips raising the event when there are no subscribers.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
