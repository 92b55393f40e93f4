/*
 * Keeps the catalogue of built-in output timings, keyed by format ID and held in key order, and
 * answers questions about them. The constructor fills it through ResetToFactory, which clears the
 * list and adds each record through AddFactory, so every instance starts with the full set and a
 * reset discards anything callers added. Lookups go through the indexer that returns null for a
 * missing key, and ToString and GetVallaraSupportedFormat build on it. GetSpyderSupportedFormats
 * hands out the list itself, while GetVallaraSupportedFormats builds a new, filtered list whose
 * values read the catalogue lazily. The static CanFrameLock overloads turn a format or rate into
 * its enum name, and canFrameLock compares the rate token in that name with a fixed set of tokens
 * for each family of input field rates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Common;

namespace Calrevel.Common
{
    /// <summary>
    /// Factory catalogue of output timings keyed by FactoryOutputFormat. SortedList orders entries
    /// by the enum's numeric value, so enumeration order does not depend on the order of the
    /// AddFactory calls.
    /// </summary>
    public class OutputConfigFactorySortedList : SortedList<FactoryOutputFormat, CoreOutputConfigBase>
    {
        /// <summary>
        /// The list is filled with the full factory set as soon as it is built, so a new instance
        /// is never empty.
        /// </summary>
        public OutputConfigFactorySortedList()
            :base()
        {
            // ResetToFactory is virtual and is called from this constructor. An override therefore
            // runs before the derived class's constructor body and cannot rely on fields that body
            // sets.
            ResetToFactory();
        }

        /// <summary>
        /// Hides the base indexer so a missing key returns null instead of throwing
        /// KeyNotFoundException. This only applies through a reference typed as this class; through
        /// a SortedList reference the base indexer still throws. There is no setter here, so writes
        /// go through Add or base.
        /// </summary>
        public CoreOutputConfigBase this[FactoryOutputFormat ID]
        {
            // The get does two lookups, ContainsKey and then base[ID], and each is a binary search
            // over the sorted keys.
            get
            {
                // This branch is taken for a key removed through Remove, for any key after Clear,
                // and for a format that ResetToFactory never adds.
                if (!this.ContainsKey(ID))
                    return null;

                // This read must be qualified with base, because a bare this[ID] here would call
                // this same indexer again and recurse without end.
                return base[ID];
            }
        }

        /// <summary>
        /// Adds a factory default to the OutputFormatData store.
        /// </summary>
        /// <param name="isInterlaced">if set to <c>true</c> [is interlaced].</param>
        /// <param name="vTotal">The vertical total.</param>
        /// <param name="vActive">The vertical active.</param>
        /// <param name="vFP">The vertical front porch.</param>
        /// <param name="vSync">The vertical sync width.</param>
        /// <param name="hTotal">The horizontal total.</param>
        /// <param name="hActive">The horizontal active.</param>
        /// <param name="hFP">The horizontal front porch.</param>
        /// <param name="hSync">The horizontal sync width.</param>
        /// <param name="postSerrEnd">The post serration end.</param>
        /// <param name="syncType">Type of the synchronize.</param>
        /// <param name="eq">The eq.</param>
        /// <param name="preEq">The pre eq.</param>
        /// <param name="postEq">The post eq.</param>
        /// <param name="serr">The serr.</param>
        CoreOutputConfigBase AddFactory(FactoryOutputFormat factoryID, string name,
            VerticalRefreshRate vRefresh, bool isInterlaced,
            int vTotal, int vActive, float vFP, float vSync,
            int hTotal, int hActive, int hFP, int hSync, int postSerrEnd,
            OutputSyncType syncType, OutputEq eq, float preEq, float postEq, OutputSerrations serr)
        {
            // The enum value is stored as an int ID, so ID and the sort key always agree for
            // factory entries.
            var actData = new CoreOutputConfigBase();
            actData.ID = (int)factoryID;
            // Name is free display text and plays no part in sorting or lookup.
            // ToString(FactoryOutputFormat) ignores it and builds its text from HActive, VActive
            // and RefreshRate.
            actData.Name = name;
            // IsFactory marks the record as one of the built-in defaults.
            actData.IsFactory = true;

            // Every factory call passes false, so the interlaced filter in
            // GetVallaraSupportedFormats removes nothing from the factory set and only acts on
            // records that callers add.
            actData.IsInterlaced = isInterlaced;
            // RefreshRate is what CanFrameLock(CoreOutputConfigBase, FieldRate), ToString and the
            // Vallara rate filter read. The rate token in the format ID's name is read only by
            // CanFrameLock(FactoryOutputFormat, FieldRate). For p1080_29 both give the token "29".
            actData.RefreshRate = vRefresh;
            actData.VTotal = vTotal;
            actData.VActive = vActive;
            actData.VFrontPorch = vFP;
            actData.VSyncWidth = vSync;

            // The horizontal values are all ints, so every horizontal back porch, worked out as
            // hTotal − hActive − hFP − hSync, is a whole pixel count. For XGA @59.94Hz that is
            // 1344 − 1024 − 48 − 104 = 168.
            actData.HTotal = hTotal;
            actData.HActive = hActive;
            actData.HFrontPorch = hFP;
            actData.HSyncWidth = hSync;

            // The factory set uses only three values here: 0, 136 in both 1366x768 entries, and
            // 176 in every 1920x1080 entry and in the 2048x1080 entries at 24 and 23.98 Hz.
            actData.PostSerrationEnd = postSerrEnd;
            // The factory set uses five sync types: negHV, posHV, negHposV, posHnegV and TriLevel.
            actData.SyncType = syncType;

            // Eq and the two pulse counts go together. Every entry with OutputEq.OFF passes 0 for
            // both preEq and postEq, so a nonzero count never appears with equalisation off.
            actData.Eq = eq;
            actData.PreEqPulses = preEq;
            actData.PostEqPulses = postEq;
            // Serrations are set apart from Eq. 720p and the entries with postSerrEnd 176 use
            // FullLine serrations with Eq OFF.
            actData.Serrations = serr;

            // SortedList.Add throws ArgumentException on a duplicate key, so each factoryID may be
            // added only once per reset.
            Add(factoryID, actData);
            // Reads back through the null-returning indexer. The key was just added, so this
            // returns the same record.
            return this[factoryID];
        }

        /// <summary>
        /// Rebuilds the whole catalogue. It must clear first, because re-adding an existing key
        /// throws. Any reference a caller holds to the list sees the new contents.
        /// </summary>
        public virtual void ResetToFactory()
        {
            // AddFactory has no access modifier and is therefore private, so an override of
            // ResetToFactory in a derived class cannot call it. Such an override can call
            // base.ResetToFactory() and then Add its own records, bearing in mind that it runs
            // inside this class's constructor. Clear also drops every record that callers added
            // with Add.
            Clear();

            #region Factory Elements

            #region Non-Interlaced
            // Every timing here follows total = active + front porch + sync + back porch. For VGA,
            // 800 − 640 − 16 − 64 leaves 80 pixels of horizontal back porch, and 525 − 480 − 3 − 3
            // leaves 39 lines. The pixel rate is 800 × 525 × 59.94 ≈ 25.17 MHz.
            AddFactory(
                factoryID: FactoryOutputFormat.VGA_59,
                name: "VGA @59.94Hz",
                vRefresh: VerticalRefreshRate.FR_59_94,
                isInterlaced: false,
                vTotal: 525,
                vActive: 480,
                vFP: 3.0f,
                vSync: 3.0f,
                hTotal: 800,
                hActive: 640,
                hFP: 16,
                hSync: 64,
                postSerrEnd: 0,
                syncType: OutputSyncType.negHV,
                eq: OutputEq.OFF,
                preEq: 0f,
                postEq: 0f,
                serr: OutputSerrations.OFF);

            // Back porch is 1024 − 800 − 32 − 80 = 112 pixels and 630 − 600 − 3 − 3 = 24 lines.
            // That gives a pixel rate of 1024 × 630 × 59.94 ≈ 38.67 MHz. Unlike VGA, it uses
            // positive sync on both axes.
            AddFactory(
                factoryID: FactoryOutputFormat.SVGA_59,
                name: "SVGA @59.94Hz",
                vRefresh: VerticalRefreshRate.FR_59_94,
                isInterlaced: false,
                vTotal: 630,
                vActive: 600,
                vFP: 3.0f,
                vSync: 3.0f,
                hTotal: 1024,
                hActive: 800,
                hFP: 32,
                hSync: 80,

                postSerrEnd: 0,
                syncType: OutputSyncType.posHV,
                eq: OutputEq.OFF,
                preEq: 0f,
                postEq: 0f,
                serr: OutputSerrations.OFF);

            // Vertical back porch is 819 − 768 − 3 − 3 = 45 lines, and the pixel rate is 1344 ×
            // 819 × 59.94 ≈ 65.98 MHz. Sync is negative on both axes, as in VGA.
            AddFactory(
                factoryID: FactoryOutputFormat.XGA_59,
                name: "XGA @59.94Hz",
                vRefresh: VerticalRefreshRate.FR_59_94,
                isInterlaced: false,
                vTotal: 819,
                vActive: 768,
                vFP: 3.0f,
                vSync: 3.0f,
                hTotal: 1344,
                hActive: 1024,
                hFP: 48,
                hSync: 104,

                postSerrEnd: 0,
                syncType: OutputSyncType.negHV,
                eq: OutputEq.OFF,
                preEq: 0f,
                postEq: 0f,
                serr: OutputSerrations.OFF);

            // The 59.94 Hz SXGA uses 1050 total lines; the 50 Hz entry below uses 1080, with the
            // same 1688-pixel line.
            AddFactory(
                        factoryID: FactoryOutputFormat.SXGA_59,
                        name: "SXGA @59.94hz",
                        vRefresh: VerticalRefreshRate.FR_59_94,
                        isInterlaced: false,
                        vTotal: 1050,
                        vActive: 1024,
                        vFP: 3.0f,
                        vSync: 3.0f,
                        hTotal: 1688,
                        hActive: 1280,
                        hFP: 80,
                        hSync: 136,

                        postSerrEnd: 0,
                        syncType: OutputSyncType.posHV,
                        eq: OutputEq.OFF,
                        preEq: 0f,
                        postEq: 0f,
                        serr: OutputSerrations.OFF);

            // Back porch is 2130 − 1600 − 112 − 168 = 250 pixels and 1287 − 1200 − 3 − 3 = 81
            // lines, for about 164.31 MHz. The 50 Hz UXGA keeps the 2130-pixel line and cuts the
            // total to 1250 lines.
            AddFactory(
                    factoryID: FactoryOutputFormat.UXGA_59,
                    name: "UXGA @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1287,
                    vActive: 1200,
                    vFP: 3.0f,
                    vSync: 3.0f,
                    hTotal: 2130,
                    hActive: 1600,
                    hFP: 112,
                    hSync: 168,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 2800 − 2048 − 152 − 224 = 376 pixels and 1575 − 1536 − 3 − 3 = 33
            // lines, and the pixel rate is 2800 × 1575 × 59.94 ≈ 264.34 MHz. Its 1536 lines are
            // within the 1600-line limit, so GetVallaraSupportedFormats keeps it.
            AddFactory(
                    factoryID: FactoryOutputFormat.QXGA_59,
                    name: "QXGA @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1575,
                    vActive: 1536,
                    vFP: 3.0f,
                    vSync: 3.0f,
                    hTotal: 2800,
                    hActive: 2048,
                    hFP: 152,
                    hSync: 224,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // It has the same 525 lines as VGA with a 5-line sync, leaving 525 − 480 − 3 − 5 = 37
            // lines of back porch. Horizontal back porch is 1056 − 848 − 24 − 80 = 104, and the
            // pixel rate is 1056 × 525 × 59.94 ≈ 33.23 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p848x480_59,
                    name: "848x480 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 525,
                    vActive: 480,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1056,
                    hActive: 848,
                    hFP: 24,
                    hSync: 80,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // It has eight more pixels and four more lines than 848x480. hTotal rises by the same
            // eight (1056 to 1064), so the horizontal back porch stays at 104, while the four
            // extra lines come out of the vertical back porch, which drops from 37 to 33.
            AddFactory(
                    factoryID: FactoryOutputFormat.p856x484_59,
                    name: "856x484 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 525,
                    vActive: 484,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1064,
                    hActive: 856,
                    hFP: 24,
                    hSync: 80,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Only 550 − 540 − 3 − 5 = 2 lines of vertical back porch remain, the fewest of any
            // 59.94 Hz entry. Horizontal back porch is 1216 − 960 − 32 − 96 = 128 pixels.
            AddFactory(
                    factoryID: FactoryOutputFormat.p960x540_59,
                    name: "960x540 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 550,
                    vActive: 540,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1216,
                    hActive: 960,
                    hFP: 32,
                    hSync: 96,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 1296 − 1024 − 40 − 96 = 136 pixels and 630 − 576 − 3 − 5 = 46 lines.
            // The 630-line total is the same as in SVGA @59.94Hz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1024x576_59,
                    name: "1024x576 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 630,
                    vActive: 576,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1296,
                    hActive: 1024,
                    hFP: 40,
                    hSync: 96,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 1680 − 1280 − 72 − 128 = 200 pixels and 825 − 800 − 3 − 6 = 16 lines,
            // which gives 1680 × 825 × 59.94 ≈ 83.08 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1280x800_59,
                    name: "1280x800 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 825,
                    vActive: 800,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 1680,
                    hActive: 1280,
                    hFP: 72,
                    hSync: 128,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // One of the few entries outside the 1080 family with a nonzero postSerrEnd; 136 here
            // equals its hSync width.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1366x768_59,
                    name: "1366x768 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 819,
                    vActive: 768,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1776,
                    hActive: 1366,
                    hFP: 72,
                    hSync: 136,

                    postSerrEnd: 136,
                    syncType: OutputSyncType.negHposV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // It shares the 1050-line total of SXGA @59.94Hz. Vertical back porch is 1050 − 1024 −
            // 3 − 6 = 17 lines, and horizontal is 2128 − 1600 − 96 − 168 = 264 pixels.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1600x1024_59,
                    name: "1600x1024 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1050,
                    vActive: 1024,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 2128,
                    hActive: 1600,
                    hFP: 96,
                    hSync: 168,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 1864 − 1400 − 88 − 144 = 232 pixels and 1125 − 1050 − 3 − 4 = 68
            // lines. The 50 Hz entry keeps both totals and moves 8 pixels from the front porch to
            // the back porch.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1400x1050_59,
                    name: "1400x1050 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1050,
                    vFP: 3.0f,
                    vSync: 4.0f,
                    hTotal: 1864,
                    hActive: 1400,
                    hFP: 88,
                    hSync: 144,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 2240 − 1680 − 104 − 176 = 280 pixels and 1125 − 1050 − 3 − 6 = 66
            // lines, and the pixel rate is 2240 × 1125 × 59.94 ≈ 151.05 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1680x1050_59,
                    name: "1680x1050 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1050,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 2240,
                    hActive: 1680,
                    hFP: 104,
                    hSync: 176,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 2592 − 1920 − 136 − 200 = 336 pixels and 1287 − 1200 − 3 − 6 = 78
            // lines, and the pixel rate is 2592 × 1287 × 59.94 ≈ 199.95 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1920x1200_59,
                    name: "1920x1200 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1287,
                    vActive: 1200,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 2592,
                    hActive: 1920,
                    hFP: 136,
                    hSync: 200,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Same active size and line count as the previous entry, but with much less horizontal
            // blanking. 2120 − 1920 gives 200 blank pixels against 2592 − 1920 = 672.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1920x1200DVI_59,
                    name: "1920x1200RB @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1287,
                    vActive: 1200,
                    vFP: 3.0f,
                    vSync: 3.0f,
                    hTotal: 2120,
                    hActive: 1920,
                    hFP: 64,
                    hSync: 32,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);


            // It keeps the 2200 × 1125 raster of 1080p @59.94Hz but adds 128 pixels to the active
            // line, which leaves 2200 − 2048 − 44 − 44 = 64 pixels of back porch. With vFP 2 the
            // vertical back porch is 1125 − 1080 − 2 − 5 = 38 lines. Unlike the 1920-wide entry,
            // postSerrEnd is 0 and serrations are off.
            AddFactory(
                    factoryID: FactoryOutputFormat.p2048x1080_59,
                    name: "2048x1080 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 2.0f,
                    vSync: 5.0f,
                    hTotal: 2200,
                    hActive: 2048,
                    hFP: 44,
                    hSync: 44,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 2752 − 2048 − 136 − 216 = 352 pixels and 1245 − 1200 − 3 − 10 = 32
            // lines, and the pixel rate is 2752 × 1245 × 59.94 ≈ 205.37 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p2048x1200_59,
                    name: "2048x1200 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,

                    isInterlaced: false,
                    vTotal: 1245,
                    vActive: 1200,
                    vFP: 3.0f,
                    vSync: 10.0f,
                    hTotal: 2752,
                    hActive: 2048,
                    hFP: 136,
                    hSync: 216,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.negHposV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // The RB entry blanks 2200 − 2048 = 152 pixels per line, against 2752 − 2048 = 704 in
            // the entry above. That leaves a back porch of 2200 − 2048 − 48 − 32 = 72 pixels, and
            // vertically 1235 − 1200 − 3 − 10 = 22 lines.
            AddFactory(
                    factoryID: FactoryOutputFormat.p2048x1200DVI_59,
                    name: "2048x1200RB @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1235,
                    vActive: 1200,
                    vFP: 3.0f,
                    vSync: 10.0f,
                    hTotal: 2200,
                    hActive: 2048,
                    hFP: 48,
                    hSync: 32,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHnegV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 2720 − 2560 − 48 − 32 = 80 pixels and 1646 − 1600 − 3 − 6 = 37 lines,
            // for about 268.36 MHz. At exactly 2560 × 1600 it sits on both of the size limits in
            // GetVallaraSupportedFormats, which are inclusive, so it is kept.
            AddFactory(
                    factoryID: FactoryOutputFormat.p2560x1600_59,
                    name: "2560x1600 @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1646,
                    vActive: 1600,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 2720,
                    hActive: 2560,
                    hFP: 48,
                    hSync: 32,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHnegV,
                    eq: OutputEq.OFF,
                    preEq: 0.0f,
                    postEq: 0.0f,
                    serr: OutputSerrations.OFF);

            // One of only two entries with equalisation enabled; 575p below is the other. It uses
            // 3 pre and 3 post pulses with full-line serrations. Horizontal back porch is 858 −
            // 720 − 16 − 58 = 64, and vertical is 525 − 486 − 3 − 3 = 33 lines.
            AddFactory(
                    factoryID: FactoryOutputFormat.p480_59,
                    name: "480p @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 525,
                    vActive: 486,
                    vFP: 3.0f,
                    vSync: 3.0f,
                    hTotal: 858,
                    hActive: 720,
                    hFP: 16,
                    hSync: 58,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.negHV,
                    eq: OutputEq.FullLine,
                    preEq: 3.0f,
                    postEq: 3.0f,
                    serr: OutputSerrations.FullLine);

            // Pixel rate is 1650 × 750 × 59.94 ≈ 74.18 MHz. The 720p @50Hz entry keeps 750 lines
            // and widens the line to 1980.
            AddFactory(
                    factoryID: FactoryOutputFormat.p720_59,
                    name: "720p @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 750,
                    vActive: 720,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1650,
                    hActive: 1280,
                    hFP: 70,
                    hSync: 40,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            // Pixel rate is 2200 × 1125 × 59.94 ≈ 148.35 MHz. Horizontal back porch is 2200 − 1920
            // − 44 − 44 = 192. The 50, 25, 24 and 23.98 Hz 1080 entries keep 1125 lines and only
            // stretch hTotal and hFP.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1080_59,
                    name: "1080p @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 4.0f,
                    vSync: 5.0f,
                    hTotal: 2200,
                    hActive: 1920,
                    hFP: 44,
                    hSync: 44,
                    postSerrEnd: 176,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            // Differs from the 1080p @59.94Hz entry only in hFP, 88 against 44, which shortens the
            // back porch from 192 to 148.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1080_Q4K_59,
                    name: "1080p Quad 4K @59.94Hz",
                    vRefresh: VerticalRefreshRate.FR_59_94,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 4.0f,
                    vSync: 5.0f,
                    hTotal: 2200,
                    hActive: 1920,
                    hFP: 88,
                    hSync: 44,

                    postSerrEnd: 176,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            #region MicroTile
            // The three MicroTile entries and 2560x1600 share hFP 48, hSync 32 and an 80-pixel
            // back porch. Only hActive and the totals change. This entry uses the same 1646-line
            // total as 2560x1600 @59.94Hz.
            AddFactory(
                   factoryID: FactoryOutputFormat.MicroTile_1x3_59,
                   name: "MicroTile 1x3 (720x1620) @ 59.94Hz",
                   vRefresh: VerticalRefreshRate.FR_59_94,

                   isInterlaced: false,
                   vTotal: 1646,
                   vActive: 1620,
                   vFP: 3.0f,
                   vSync: 10.0f,
                   hTotal: 880,
                   hActive: 720,
                   hFP: 48,
                   hSync: 32,

                   postSerrEnd: 0,
                   syncType: OutputSyncType.posHnegV,
                   eq: OutputEq.OFF,
                   preEq: 0f,
                   postEq: 0f,
                   serr: OutputSerrations.OFF);

            // Vertical back porch is 1646 − 1620 − 3 − 10 = 13 lines, as in the 1x3 entry. The
            // wider 1600-pixel line gives 1600 × 1646 × 59.94 ≈ 157.86 MHz.
            AddFactory(
                   factoryID: FactoryOutputFormat.MicroTile_2x3_59,
                   name: "MicroTile 2x3 (1440x1620) @ 59.94Hz",
                   vRefresh: VerticalRefreshRate.FR_59_94,

                   isInterlaced: false,
                   vTotal: 1646,
                   vActive: 1620,
                   vFP: 3.0f,
                   vSync: 10.0f,
                   hTotal: 1600,
                   hActive: 1440,
                   hFP: 48,
                   hSync: 32,

                   postSerrEnd: 0,
                   syncType: OutputSyncType.posHnegV,
                   eq: OutputEq.OFF,
                   preEq: 0f,
                   postEq: 0f,
                   serr: OutputSerrations.OFF);

            // Its 1080 active lines sit in a 1111-line total, leaving 1111 − 1080 − 3 − 10 = 18
            // lines of back porch. Unlike the 1x3 and 2x3 entries it fits within 2560x1600, so
            // GetVallaraSupportedFormats keeps it.
            AddFactory(
                   factoryID: FactoryOutputFormat.MicroTile_3x2_59,
                   name: "MicroTile 3x2 (2160x1080) @ 59.94Hz",
                   vRefresh: VerticalRefreshRate.FR_59_94,

                   isInterlaced: false,
                   vTotal: 1111,
                   vActive: 1080,
                   vFP: 3.0f,
                   vSync: 10.0f,
                   hTotal: 2320,
                   hActive: 2160,
                   hFP: 48,
                   hSync: 32,

                   postSerrEnd: 0,
                   syncType: OutputSyncType.posHnegV,
                   eq: OutputEq.OFF,
                   preEq: 0f,
                   postEq: 0f,
                   serr: OutputSerrations.OFF);
            #endregion

            // Same 2200 × 1125 raster as 1080p @59.94Hz at half the frame rate. It is the only
            // factory entry using TriLevel sync.
            AddFactory(
                   factoryID: FactoryOutputFormat.p1080_29,
                   name: "1080p @29Hz",
                   vRefresh: VerticalRefreshRate.FR_29_97,

                   isInterlaced: false,
                   vTotal: 1125,
                   vActive: 1080,
                   vFP: 4.0f,
                   vSync: 5.0f,
                   hTotal: 2200,
                   hActive: 1920,
                   hFP: 44,
                   hSync: 44,

                   postSerrEnd: 176,
                   syncType: OutputSyncType.TriLevel,
                   eq: OutputEq.OFF,
                   preEq: 0f,
                   postEq: 0f,
                   serr: OutputSerrations.FullLine);
            #endregion

            #region 50 Hz

            // Keeps VGA's 800-pixel line but uses 540 lines instead of 525. That gives 800 × 540 ×
            // 50 = 21.6 MHz.
            AddFactory(
                   factoryID: FactoryOutputFormat.VGA_50,
                   name: "VGA @50Hz",
                   vRefresh: VerticalRefreshRate.FR_50,

                   isInterlaced: false,
                   vTotal: 540,
                   vActive: 480,
                   vFP: 3.0f,
                   vSync: 3.0f,
                   hTotal: 800,
                   hActive: 640,
                   hFP: 16,
                   hSync: 64,

                   postSerrEnd: 0,
                   syncType: OutputSyncType.negHV,
                   eq: OutputEq.OFF,
                   preEq: 0f,
                   postEq: 0f,
                   serr: OutputSerrations.OFF);

            // Back porch is 1056 − 800 − 24 − 72 = 160 pixels and 625 − 600 − 3 − 3 = 19 lines.
            // The pixel rate is exactly 1056 × 625 × 50 = 33 MHz.
            AddFactory(
                   factoryID: FactoryOutputFormat.SVGA_50,
                   name: "SVGA @50Hz",
                   vRefresh: VerticalRefreshRate.FR_50,

                   isInterlaced: false,
                   vTotal: 625,
                   vActive: 600,
                   vFP: 3.0f,
                   vSync: 3.0f,
                   hTotal: 1056,
                   hActive: 800,
                   hFP: 24,
                   hSync: 72,

                   postSerrEnd: 0,
                   syncType: OutputSyncType.posHV,
                   eq: OutputEq.OFF,
                   preEq: 0f,
                   postEq: 0f,
                   serr: OutputSerrations.OFF);

            // It keeps the 1344-pixel line of XGA @59.94Hz with hFP 40, so the back porch is 1344
            // − 1024 − 40 − 104 = 176. The 800 lines leave 26 lines of vertical back porch, and
            // the pixel rate is 1344 × 800 × 50 = 53.76 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.XGA_50,
                    name: "XGA @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,

                    isInterlaced: false,
                    vTotal: 800,
                    vActive: 768,
                    vFP: 3.0f,
                    vSync: 3.0f,
                    hTotal: 1344,
                    hActive: 1024,
                    hFP: 40,
                    hSync: 104,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.negHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // hFP and hSync shrink to 72 and 128 from 80 and 136, so the horizontal back porch
            // grows from 192 to 1688 − 1280 − 72 − 128 = 208. Vertical back porch is 1080 − 1024 −
            // 3 − 3 = 50 lines.
            AddFactory(
                    factoryID: FactoryOutputFormat.SXGA_50,
                    name: "SXGA @50Hz",

                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1080,
                    vActive: 1024,
                    vFP: 3.0f,
                    vSync: 3.0f,
                    hTotal: 1688,
                    hActive: 1280,
                    hFP: 72,
                    hSync: 128,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 1250 − 1200 − 3 − 3 = 44 lines and 2130 − 1600 − 96 − 168 = 266
            // pixels, and the pixel rate is 2130 × 1250 × 50 = 133.125 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.UXGA_50,
                    name: "UXGA @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1250,
                    vActive: 1200,
                    vFP: 3.0f,
                    vSync: 3.0f,
                    hTotal: 2130,
                    hActive: 1600,
                    hFP: 96,
                    hSync: 168,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Both totals change from the 59.94 Hz entry: the line shortens to 2600 pixels and the
            // frame grows to 1800 lines, which leaves 1800 − 1536 − 3 − 3 = 258 lines of back
            // porch. The pixel rate is 2600 × 1800 × 50 = 234 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.QXGA_50,
                    name: "QXGA @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,

                    isInterlaced: false,
                    vTotal: 1800,
                    vActive: 1536,
                    vFP: 3.0f,
                    vSync: 3.0f,
                    hTotal: 2600,
                    hActive: 2048,
                    hFP: 144,
                    hSync: 216,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Horizontal timing is the same as in the 59.94 Hz entry. The 540-line total leaves
            // 540 − 480 − 3 − 5 = 52 lines of back porch, and the pixel rate is 1056 × 540 × 50 =
            // 28.512 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p848x480_50,
                    name: "848x480 @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 540,
                    vActive: 480,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1056,
                    hActive: 848,
                    hFP: 24,
                    hSync: 80,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Horizontal timing matches 856x484 @59.94Hz. Vertically, 540 − 484 − 3 − 5 leaves 48
            // lines of back porch.
            AddFactory(
                    factoryID: FactoryOutputFormat.p856x484_50,
                    name: "856x484 @50Hz",

                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 540,
                    vActive: 484,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1064,
                    hActive: 856,
                    hFP: 24,
                    hSync: 80,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // hFP drops from 32 to 24 compared with the 59.94 Hz entry, so the horizontal back
            // porch is 1216 − 960 − 24 − 96 = 136. The 600-line total gives 52 lines of vertical
            // back porch instead of 2.
            AddFactory(
                    factoryID: FactoryOutputFormat.p960x540_50,
                    name: "960x540 @50Hz",

                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 600,
                    vActive: 540,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1216,
                    hActive: 960,
                    hFP: 24,
                    hSync: 96,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // The 625 lines, as in SVGA @50Hz and 575p, leave 625 − 576 − 3 − 5 = 41 lines of back
            // porch. hFP 32 gives 1296 − 1024 − 32 − 96 = 144 pixels of back porch, and the pixel
            // rate is 1296 × 625 × 50 = 40.5 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1024x576_50,
                    name: "1024x576 @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 625,
                    vActive: 576,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1296,
                    hActive: 1024,
                    hFP: 32,
                    hSync: 96,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Horizontal timing, sync type and postSerrEnd are identical to the 59.94 Hz entry.
            // Only vTotal drops, from 819 to 800, which leaves 800 − 768 − 3 − 5 = 24 lines of
            // back porch.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1366x768_50,
                    name: "1366x768 @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 800,
                    vActive: 768,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1776,
                    hActive: 1366,
                    hFP: 72,
                    hSync: 136,
                    postSerrEnd: 136,
                    syncType: OutputSyncType.negHposV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 1680 − 1280 − 56 − 128 = 216 pixels and 900 − 800 − 3 − 6 = 91 lines,
            // so this 50 Hz entry has more lines per frame than the 825 of its 59.94 Hz partner.
            // The pixel rate is 1680 × 900 × 50 = 75.6 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1280x800_50,
                    name: "1280x800 @50Hz",

                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 900,
                    vActive: 800,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 1680,
                    hActive: 1280,
                    hFP: 56,
                    hSync: 128,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // It uses the 1080-line total of SXGA @50Hz, which leaves 1080 − 1024 − 3 − 6 = 47
            // lines and 2128 − 1600 − 88 − 168 = 272 pixels of back porch.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1600x1024_50,
                    name: "1600x1024 @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1080,
                    vActive: 1024,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 2128,
                    hActive: 1600,
                    hFP: 88,
                    hSync: 168,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Vertical timing is identical to the 59.94 Hz entry, and the pixel rate is 1864 ×
            // 1125 × 50 = 104.85 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1400x1050_50,
                    name: "1400x1050 @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1050,
                    vFP: 3.0f,
                    vSync: 4.0f,
                    hTotal: 1864,
                    hActive: 1400,
                    hFP: 80,
                    hSync: 144,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // hFP falls from 104 to 80, so the back porch is 2240 − 1680 − 80 − 176 = 304. With
            // the same 1125 lines, the pixel rate is exactly 2240 × 1125 × 50 = 126 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1680x1050_50,
                    name: "1680x1050 @50Hz",

                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1050,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 2240,
                    hActive: 1680,
                    hFP: 80,
                    hSync: 176,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 2592 − 1920 − 120 − 200 = 352 pixels and 1250 − 1200 − 3 − 6 = 41
            // lines, and the pixel rate is 2592 × 1250 × 50 = 162 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1920x1200_50,
                    name: "1920x1200 @50Hz",

                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1250,
                    vActive: 1200,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 2592,
                    hActive: 1920,
                    hFP: 120,
                    hSync: 200,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // This size and 1920x1440 appear only in the 50 Hz set. Back porch is 2512 − 1856 −
            // 128 − 192 = 336 pixels and 1440 − 1392 − 3 − 4 = 41 lines. At 1392 lines it passes
            // the Vallara size limit.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1856x1392_50,
                    name: "1856x1392 @50Hz",

                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1440,
                    vActive: 1392,
                    vFP: 3.0f,
                    vSync: 4.0f,
                    hTotal: 2512,
                    hActive: 1856,
                    hFP: 128,
                    hSync: 192,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Back porch is 2608 − 1920 − 136 − 200 = 352 pixels and 1500 − 1440 − 3 − 4 = 53
            // lines, and the pixel rate is 2608 × 1500 × 50 = 195.6 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1920x1440_50,
                    name: "1920x1440 @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1500,
                    vActive: 1440,
                    vFP: 3.0f,
                    vSync: 4.0f,
                    hTotal: 2608,
                    hActive: 1920,
                    hFP: 136,
                    hSync: 200,

                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Every timing value matches 2048x1080 @59.94Hz, so the same raster simply runs at
            // 2200 × 1125 × 50 = 123.75 MHz. 1080p @50Hz instead stretches the line.
            AddFactory(
                    factoryID: FactoryOutputFormat.p2048x1080_50,
                    name: "2048x1080 @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 2.0f,
                    vSync: 5.0f,
                    hTotal: 2200,
                    hActive: 2048,
                    hFP: 44,
                    hSync: 44,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.OFF);

            // Horizontal timing is the same as at 59.94 Hz. The 1638-line total leaves 1638 − 1600
            // − 3 − 6 = 29 lines of back porch, and the pixel rate is 2720 × 1638 × 50 = 222.768
            // MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p2560x1600_50,
                    name: "2560x1600 @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1638,
                    vActive: 1600,
                    vFP: 3.0f,
                    vSync: 6.0f,
                    hTotal: 2720,
                    hActive: 2560,
                    hFP: 48,
                    hSync: 32,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHnegV,
                    eq: OutputEq.OFF,
                    preEq: 0.0f,
                    postEq: 0.0f,
                    serr: OutputSerrations.OFF);

            // Half-line values like 2.5 are why vFP, vSync, preEq and postEq are floats. Vertical
            // back porch is 625 − 576 − 2.5 − 2.5 = 44 lines.
            AddFactory(
                    factoryID: FactoryOutputFormat.p575_50,
                    name: "575p @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 625,
                    vActive: 576,
                    vFP: 2.5f,
                    vSync: 2.5f,
                    hTotal: 864,
                    hActive: 720,
                    hFP: 12,
                    hSync: 58,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.negHV,
                    eq: OutputEq.FullLine,
                    preEq: 2.5f,
                    postEq: 2.5f,
                    serr: OutputSerrations.FullLine);

            // Pixel rate is 1980 × 750 × 50 = 74.25 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p720_50,
                    name: "720p @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 750,
                    vActive: 720,
                    vFP: 3.0f,
                    vSync: 5.0f,
                    hTotal: 1980,
                    hActive: 1280,
                    hFP: 404,
                    hSync: 40,
                    postSerrEnd: 0,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            // Same 1125 lines as 1080p @59.94Hz with hTotal raised by 440 (2200 to 2640). All 440
            // go into the front porch (44 to 484), so sync and back porch are unchanged. Pixel
            // rate is 2640 × 1125 × 50 = 148.5 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1080_50,
                    name: "1080p @50Hz",
                    vRefresh: VerticalRefreshRate.FR_50,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 4.0f,
                    vSync: 5.0f,
                    hTotal: 2640,
                    hActive: 1920,
                    hFP: 484,
                    hSync: 44,
                    postSerrEnd: 176,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            #region MicroTile
            // The 50 Hz MicroTile 1x3 and 2x3 entries use 1638 total lines against 1646 at 59.94
            // Hz. Horizontal timing is identical.
            AddFactory(
                 factoryID: FactoryOutputFormat.MicroTile_1x3_50,
                 name: "MicroTile 1x3 (720x1620) @ 50Hz",
                 vRefresh: VerticalRefreshRate.FR_50,

                 isInterlaced: false,
                 vTotal: 1638,
                 vActive: 1620,
                 vFP: 3.0f,
                 vSync: 10.0f,
                 hTotal: 880,
                 hActive: 720,
                 hFP: 48,
                 hSync: 32,

                 postSerrEnd: 0,
                 syncType: OutputSyncType.posHnegV,
                 eq: OutputEq.OFF,
                 preEq: 0f,
                 postEq: 0f,
                 serr: OutputSerrations.OFF);

            // 1638 − 1620 − 3 − 10 leaves 5 lines of vertical back porch, against 13 at 59.94 Hz,
            // and the pixel rate is 1600 × 1638 × 50 = 131.04 MHz.
            AddFactory(
                 factoryID: FactoryOutputFormat.MicroTile_2x3_50,
                 name: "MicroTile 2x3 (1440x1620) @ 50Hz",
                 vRefresh: VerticalRefreshRate.FR_50,

                 isInterlaced: false,
                 vTotal: 1638,
                 vActive: 1620,
                 vFP: 3.0f,
                 vSync: 10.0f,
                 hTotal: 1600,
                 hActive: 1440,
                 hFP: 48,
                 hSync: 32,

                 postSerrEnd: 0,
                 syncType: OutputSyncType.posHnegV,
                 eq: OutputEq.OFF,
                 preEq: 0f,
                 postEq: 0f,
                 serr: OutputSerrations.OFF);

            // The total is 1106 lines, against 1111 at 59.94 Hz, which leaves 1106 − 1080 − 3 − 10
            // = 13 lines of back porch. As at 59.94 Hz, it falls within the Vallara size limits.
            AddFactory(
                 factoryID: FactoryOutputFormat.MicroTile_3x2_50,
                 name: "MicroTile 3x2 (2160x1080) @ 50Hz",
                 vRefresh: VerticalRefreshRate.FR_50,

                 isInterlaced: false,
                 vTotal: 1106,
                 vActive: 1080,
                 vFP: 3.0f,
                 vSync: 10.0f,
                 hTotal: 2320,
                 hActive: 2160,
                 hFP: 48,
                 hSync: 32,

                 postSerrEnd: 0,
                 syncType: OutputSyncType.posHnegV,
                 eq: OutputEq.OFF,
                 preEq: 0f,
                 postEq: 0f,
                 serr: OutputSerrations.OFF);
            #endregion

            // Same raster as 1080p @50Hz at half the rate, so 74.25 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1080_25,
                    name: "1080p @25Hz",
                    vRefresh: VerticalRefreshRate.FR_25,

                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 4.0f,
                    vSync: 5.0f,
                    hTotal: 2640,
                    hActive: 1920,
                    hFP: 484,
                    hSync: 44,

                    postSerrEnd: 176,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            // hTotal grows by 550 over 1080p @59.94Hz, and all of it goes into the front porch (44
            // to 594). Pixel rate is 2750 × 1125 × 24 = 74.25 MHz.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1080_24,
                    name: "1080p @24Hz",
                    vRefresh: VerticalRefreshRate.FR_24,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 4.0f,
                    vSync: 5.0f,
                    hTotal: 2750,
                    hActive: 1920,
                    hFP: 594,
                    hSync: 44,

                    postSerrEnd: 176,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            // 128 more active pixels than 1080p @24Hz are taken from the front porch (594 to 466).
            // The back porch stays at 2750 − 2048 − 466 − 44 = 192.
            AddFactory(
                    factoryID: FactoryOutputFormat.p2048x1080_24,
                    name: "2048x1080 @24Hz",
                    vRefresh: VerticalRefreshRate.FR_24,

                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 4.0f,
                    vSync: 5.0f,
                    hTotal: 2750,
                    hActive: 2048,
                    hFP: 466,
                    hSync: 44,
                    postSerrEnd: 176,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            // Same raster as 1080p @24Hz; only the refresh rate differs.
            AddFactory(
                    factoryID: FactoryOutputFormat.p1080_23_98,
                    name: "1080p @23.98Hz",
                    vRefresh: VerticalRefreshRate.FR_23_98,
                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 4.0f,
                    vSync: 5.0f,
                    hTotal: 2750,
                    hActive: 1920,
                    hFP: 594,
                    hSync: 44,

                    postSerrEnd: 176,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            // It uses the same raster as 2048x1080 @24Hz. Its name splits into "p2048x1080", "23"
            // and "98", so the format-name CanFrameLock checks "23". It therefore locks to NTSC,
            // FR_29_97 and FR_23_98 inputs, but not to FR_24.
            AddFactory(
                    factoryID: FactoryOutputFormat.p2048x1080_23_98,
                    name: "2048x1080 @23.98Hz",
                    vRefresh: VerticalRefreshRate.FR_23_98,

                    isInterlaced: false,
                    vTotal: 1125,
                    vActive: 1080,
                    vFP: 4.0f,
                    vSync: 5.0f,
                    hTotal: 2750,
                    hActive: 2048,
                    hFP: 466,
                    hSync: 44,

                    postSerrEnd: 176,
                    syncType: OutputSyncType.posHV,
                    eq: OutputEq.OFF,
                    preEq: 0f,
                    postEq: 0f,
                    serr: OutputSerrations.FullLine);

            // This entry is 59.94 Hz although it sits in the 50 Hz region. Regions only fold
            // source text and have no effect on sort order or lookup.
            AddFactory(
                   factoryID: FactoryOutputFormat.p1920x2160_59,
                   name: "1920x2160 @59.94Hz",
                   vRefresh: VerticalRefreshRate.FR_59_94,

                   isInterlaced: false,
                   vTotal: 2200,
                   vActive: 2160,
                   vFP: 3.0f,
                   vSync: 10.0f,
                   hTotal: 2656,
                   hActive: 1920,
                   hFP: 140,
                   hSync: 208,

                   postSerrEnd: 0,
                   syncType: OutputSyncType.posHV,
                   eq: OutputEq.OFF,
                   preEq: 0f,
                   postEq: 0f,
                   serr: OutputSerrations.OFF);
            #endregion

            #endregion

        }

        /// <summary>
        /// Uses the format's enum name, so the lock check depends on the rate token of that name:
        /// the second underscore-separated token, or the third after a layout token such as "1x3"
        /// or "Q4K".
        /// </summary>
        public static bool CanFrameLock(FactoryOutputFormat format, FieldRate viRate)
        {
            // For example, FactoryOutputFormat.p1080_29 gives "p1080_29" and the token "29", which
            // locks to NTSC, FR_29_97 and FR_23_98 inputs. The record stored under the key is
            // never read; only the name counts.
            return canFrameLock(format.ToString(), viRate);
        }

        /// <summary>
        /// For a rate such as FR_59_94, the token checked is "59".
        /// </summary>
        public static bool CanFrameLock(VerticalRefreshRate rate, FieldRate viRate)
        {
            // For example, CanFrameLock(VerticalRefreshRate.FR_100, FieldRate.PAL) reads "FR_100",
            // takes "100" and returns true. Nothing here reads the catalogue, so any rate works
            // whether or not a factory entry uses it.
            return canFrameLock(rate.ToString(), viRate);
        }

        /// <summary>
        /// Checks the config's refresh rate rather than its format ID. config must not be null.
        /// </summary>
        public static bool CanFrameLock(CoreOutputConfigBase config, FieldRate viRate)
        {
            // This overload is static and reads only RefreshRate, so it also works for records
            // that are not in the catalogue. For a p1080_29 record, FR_29_97 gives "29", the same
            // token the format-name overload gets.
            return canFrameLock(config.RefreshRate.ToString(), viRate);
        }

        /// <summary>
        /// Maps a frame rate to the doubled rate used for interlaced fields. For example, FR_25
        /// gives FR_50 and FR_59_94 gives FR_119.
        /// </summary>
        public static VerticalRefreshRate GetInterlacedFieldRate(VerticalRefreshRate rate)
        {
            // Each check returns at once and no two test the same value, so their order has no
            // effect. Applying the method twice doubles twice: FR_25 gives FR_50 and then FR_100.
            if (rate == VerticalRefreshRate.FR_29_97)
                return VerticalRefreshRate.FR_59_94;

            // FR_25 and its doubled FR_50 both carry tokens that the PAL family in canFrameLock
            // accepts.
            if (rate == VerticalRefreshRate.FR_25)
                return VerticalRefreshRate.FR_50;

            // FR_30 and its doubled FR_60 both fall in the FR_30 and User family of canFrameLock,
            // so this mapping keeps the rate in the same lock family.
            if (rate == VerticalRefreshRate.FR_30)
                return VerticalRefreshRate.FR_60;

            // FR_50 doubles to FR_100, and the PAL family also accepts its token "100".
            if (rate == VerticalRefreshRate.FR_50)
                return VerticalRefreshRate.FR_100;

            // The doubled 59.94 Hz rate is named FR_119, and its token "119" is among those
            // canFrameLock accepts for NTSC, 29.97 and 23.98 inputs.
            if (rate == VerticalRefreshRate.FR_59_94)
                return VerticalRefreshRate.FR_119;

            // FR_60 doubles to FR_120, whose token "120" belongs to the 59.94 family. As a result,
            // CanFrameLock(FR_60, FieldRate.FR_30) is true while CanFrameLock(FR_120,
            // FieldRate.FR_30) is false.
            if (rate == VerticalRefreshRate.FR_60)
                return VerticalRefreshRate.FR_120;

            // Any rate not listed, such as FR_24 or FR_119, is returned unchanged.
            return rate;
        }

        /// <summary>
        /// Decides lock compatibility by string comparison on the rate token of an enum name.
        /// Renaming VerticalRefreshRate or FactoryOutputFormat members changes the result.
        /// </summary>
        private static bool canFrameLock(string s, FieldRate viRate)
        {
            // An int cast to FactoryOutputFormat or VerticalRefreshRate that matches no member
            // turns into its digits, such as "42", which has no underscore. Split then returns a
            // single element, and reading index 1 throws IndexOutOfRangeException.
            char[] delimiter = new char[] { '_' };
            // A limit of 3 keeps everything after the second underscore in the third token.
            // "FR_59_94" splits into "FR", "59", "94" and "VGA_59" into "VGA", "59". The name must
            // contain an underscore, because index 1 is read unconditionally.
            var refreshIntegerPortion = s.Split(delimiter, 3);
            // "MicroTile_1x3_59" and "p1080_Q4K_59" carry a layout token before the rate, which is
            // skipped so that "59" is checked.
            if (!refreshIntegerPortion[1].All(char.IsDigit))
                refreshIntegerPortion = refreshIntegerPortion.Skip(1).ToArray();

            // Tokens are compared with ordinal string equality, so only exact text matches: "059"
            // or "59.94" would not match "59". The third token, such as "94" or "98", is never
            // read.
            switch (viRate)
            {
                // The 59.94 family locks to the 59, 29, 23, 119 and 120 tokens. A "60" token is
                // not accepted here.
                case FieldRate.NTSC:
                case FieldRate.FR_29_97:
                // Stacked labels share one body, so a 23.98 Hz input accepts the same tokens as
                // NTSC and 29.97, including 59.94 Hz outputs. For example,
                // CanFrameLock(FactoryOutputFormat.VGA_59, FieldRate.FR_23_98) returns true.
                case FieldRate.FR_23_98:
                    if (refreshIntegerPortion[1] == "59" ||
                        refreshIntegerPortion[1] == "29" ||
                        refreshIntegerPortion[1] == "23" ||
                        refreshIntegerPortion[1] == "120" ||
                        refreshIntegerPortion[1] == "119")
                        return true;
                    // When no token in a family matches, control leaves the switch and reaches the
                    // final return false; no case goes on to try another family.
                    break;

                // The 50 Hz family locks to the 50, 25 and 100 tokens.
                case FieldRate.PAL:
                case FieldRate.FR_25:
                    // For example, p1080_25 gives "25" and locks to PAL, while p1080_24 gives "24"
                    // and does not.
                    if (refreshIntegerPortion[1] == "50" ||
                        refreshIntegerPortion[1] == "25" ||
                        refreshIntegerPortion[1] == "100")
                        return true;
                    break;

                // The 24 Hz family locks to the 24, 48 and 96 tokens.
                case FieldRate.FR_24:
                // No name that ResetToFactory adds carries a "48" or "96" token, so among the
                // factory formats an FR_48 input locks only to p1080_24 and p2048x1080_24.
                case FieldRate.FR_48:
                    if (refreshIntegerPortion[1] == "24" ||
                        refreshIntegerPortion[1] == "48" ||
                        refreshIntegerPortion[1] == "96")
                        return true;
                    break;

                // User is grouped with FR_30 and accepts only the 30 and 60 tokens.
                case FieldRate.User:
                // No format name added in ResetToFactory yields a "30" or "60" token, so the
                // format-name overload returns false for User and FR_30 inputs on every factory
                // format. Only the rate overloads, given FR_30 or FR_60, return true for them.
                case FieldRate.FR_30:
                    if (refreshIntegerPortion[1] == "30" ||
                        refreshIntegerPortion[1] == "60")
                        return true;
                    break;

                // All nine FieldRate members are handled above, so only an int cast to FieldRate
                // that matches no member lands here.
                default:
                    break;
            }


            // Any field rate not handled above, and any token that matches nothing, yields false.
            return false;
        }

        /// <summary>
        /// outputFormat must be in the list. The indexer returns null for a missing key, and
        /// reading HActive then throws.
        /// </summary>
        public string ToString(FactoryOutputFormat outputFormat)
        {
            var data = this[outputFormat];
            // FR_59_94 becomes "59.94" and FR_50 becomes "50". For example, this gives "1920 x
            // 1080 @ 59.94Hz".
            var rateDecimal = data.RefreshRate.ToString().Replace("FR_", "").Replace('_', '.');
            // The rate text comes from the enum name, not from a number, so nothing is rounded:
            // FR_23_98 shows as "23.98". Name is not used, so p1080_59 and p1080_Q4K_59 both give
            // "1920 x 1080 @ 59.94Hz".
            return string.Format("{0} x {1} @ {2}Hz", data.HActive, data.VActive, rateDecimal);
        }

        /// <summary>
        /// Returns all formats supported by the Spyder
        /// </summary>
        public SortedList<FactoryOutputFormat, CoreOutputConfigBase> GetSpyderSupportedFormats()
        {
            // Returns the live list itself, not a copy. Changes made through the result alter this
            // catalogue, and ResetToFactory rebuilds what callers see.
            return this;
        }
        /// <summary>
        /// Returns all formats supported by the VALLARA.
        /// </summary>
        /// <remarks>
        /// The `Lazy` part allows the default factory records to be pre-loaded
        /// and returned as a subset of FactoryOutputFormats, while still maintaining
        /// the Getter method.
        /// This avoids creating an extra class to handle the VALLARA subsets.
        /// </remarks>
        public SortedList<FactoryOutputFormat, Lazy<CoreOutputConfigBase>> GetVallaraSupportedFormats()
        {
            // Keeps progressive entries no larger than 2560x1600; both limits are inclusive. Only
            // 50, 59.94 and 60 Hz entries are kept. So 2560x1600 @59.94Hz passes, while 1920x2160,
            // every MicroTile 1x3 and 2x3 entry (1620 lines), and the 23.98, 24, 25 and 29.97 Hz
            // entries are excluded.
            var vallaraList = this.Where(item => !item.Value.IsInterlaced)
                                    .Where(item => item.Value.HActive <= 2560 && item.Value.VActive <= 1600)
                                    .Where(item => item.Value.RefreshRate == VerticalRefreshRate.FR_50 || item.Value.RefreshRate == VerticalRefreshRate.FR_59_94 || item.Value.RefreshRate == VerticalRefreshRate.FR_60);

            // Keys come from this SortedList, so ToDictionary sees no duplicates. Each Lazy reads
            // the catalogue on first access to Value, not when this list is built. A reset or
            // removal in between is reflected, and a removed key yields null.
            var sortedVallaraList = new SortedList<FactoryOutputFormat, Lazy<CoreOutputConfigBase>>(vallaraList.ToDictionary(item => item.Key, item => new Lazy<CoreOutputConfigBase>(() => GetVallaraSupportedFormat(item.Key))));

            // This is a new list, so adding or removing keys in it leaves the catalogue alone,
            // unlike the list from GetSpyderSupportedFormats. Each Value still resolves to the
            // catalogue's own record object. No factory entry uses FR_60, so that part of the rate
            // filter matters only for records that callers add.
            return sortedVallaraList;
        }
        /// <summary>
        /// Returns null for a format not in the catalogue, otherwise the stored record itself.
        /// </summary>
        public CoreOutputConfigBase GetVallaraSupportedFormat(FactoryOutputFormat format)
        {
            // No Vallara filter is applied here: any key in the catalogue returns its record. So
            // p1920x2160_59 or a MicroTile 1x3 entry comes back even though
            // GetVallaraSupportedFormats leaves them out.
            var fmt = this[format];
            if (fmt == null)
                return null;

            // CoreOutputConfigBase must be a class, since the indexer can return null, so the
            // record handed back is shared. Changing its fields changes the catalogue entry until
            // ResetToFactory replaces it with a new object.
            return fmt;
        }
    }
}
