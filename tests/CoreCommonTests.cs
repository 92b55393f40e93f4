/*
 * Tests the Calrevel.Common timing code. It covers CVT-style VESA format generation with normal
 * and reduced blanking, conversion to input and output configs, the EDID detailed timing
 * descriptor, and the factory format catalogue with its Vallara subset. It also covers frame-lock
 * rules across field-rate families, rate and polarity conversions, and reading the version from a
 * folder name.
 */
using System;
using System.Linq;
using Calrevel.Common;
using Xunit;

namespace Calrevel.Tests
{
    public class CoreCommonTests
    {
        [Fact]
        public void VesaFormatFollowsCvtForNormalAndReducedBlanking()
        {
            // For normal blanking, the totals are 2576 x 1120 = 2,885,120 pixels a frame. At 60 Hz
            // that is about 173.1 MHz, so the clock is 173.0 MHz, and 173,000,000 / 2,885,120
            // gives 59.96 Hz. The horizontal back porch is 2576 − 1920 − 128 − 200 = 328.
            var normal = VesaFormats.GenerateVesaFormat(1920, 1080, false, 60);
            Assert.Equal(2576, normal.HTotal);
            Assert.Equal(1120, normal.VTotal);
            Assert.Equal(173.0f, normal.ActualPixelFrequency);
            Assert.Equal(128, normal.HFrontPorch);
            Assert.Equal(200, normal.HSyncWidth);
            Assert.Equal(59.96f, normal.ActualRefreshRate, 2);

            // Reduced blanking keeps a 160-pixel horizontal blank (2080 − 1920). The clock of
            // 138.5 MHz over 2080 x 1111 gives about 59.93 Hz. Sync polarity is positive
            // horizontally and negative vertically.
            var reduced = VesaFormats.GenerateVesaFormat(1920, 1080, false, 60, true);
            Assert.Equal(2080, reduced.HTotal);
            Assert.Equal(1111, reduced.VTotal);
            Assert.Equal(138.5f, reduced.ActualPixelFrequency);
            Assert.Equal(SyncPolarity.Positive, reduced.HSyncPolarity);
            Assert.Equal(SyncPolarity.Negative, reduced.VSyncPolarity);

            // HHoldOff is 528 = 200 sync + 328 back porch, which is 2576 − 1920 − 128. VHoldOff is
            // 37 = 1120 − 1080 − 3, the vertical blank minus a 3-line front porch.
            var input = normal.ToInputConfig();
            Assert.Equal(528, input.HHoldOff);
            Assert.Equal(37, input.VHoldOff);
            Assert.Equal(2576, input.HTotal);
            Assert.Equal(InputSyncType.AutoDetect, input.SyncType);
            Assert.Equal(normal.ActualRefreshRate, input.VerticalFreq);

            var output = normal.ToOutputConfig();
            // Normal blanking maps to negHposV and reduced blanking to posHnegV. The requested
            // rate picks the matching VerticalRefreshRate value, including the 59.94 and 29.97
            // variants.
            Assert.Equal(OutputSyncType.negHposV, output.SyncType);
            Assert.Equal(VerticalRefreshRate.FR_60, output.RefreshRate);
            Assert.Equal(OutputSyncType.posHnegV, reduced.ToOutputConfig().SyncType);
            Assert.Equal(VerticalRefreshRate.FR_59_94, VesaFormats.GenerateVesaFormat(1920, 1080, false, 59.94f).ToOutputConfig().RefreshRate);
            Assert.Equal(VerticalRefreshRate.FR_30, VesaFormats.GenerateVesaFormat(1920, 1080, false, 30).ToOutputConfig().RefreshRate);
            Assert.Equal(VerticalRefreshRate.FR_29_97, VesaFormats.GenerateVesaFormat(1920, 1080, false, 29.97f).ToOutputConfig().RefreshRate);
            // CVT gives a 15:9 raster such as 1280x768 a 7-line vertical sync.
            Assert.Equal(7f, VesaFormats.GenerateVesaFormat(1280, 768, false, 60).VSyncWidth);

            // The enum overload of GenerateOutputConfig matches GenerateVesaFormat at 50 Hz, and
            // the float overload matches the 60 Hz format.
            var fifty = VesaFormats.GenerateOutputConfig(1920, 1080, false, VerticalRefreshRate.FR_50);
            Assert.Equal(VerticalRefreshRate.FR_50, fifty.RefreshRate);
            Assert.Equal(VesaFormats.GenerateVesaFormat(1920, 1080, false, 50).HTotal, fifty.HTotal);
            Assert.Equal(normal.HTotal, VesaFormats.GenerateOutputConfig(1920, 1080, false, 60f).HTotal);

            // Interlaced timings are worked out per field (540 lines) at twice the rate: 540 + 39 + 3 lines a field.
            var interlaced = VesaFormats.GenerateVesaFormat(1920, 1080, true, 60);
            Assert.Equal(2 * (540 + 39 + 3), interlaced.VTotal);
            // A range is used because the per-field clock rounding keeps the actual rate from
            // being exactly 60.
            Assert.InRange(interlaced.ActualRefreshRate, 59f, 61f);
            Assert.True(interlaced.ToInputConfig().Interlaced);
        }

        [Fact]
        public void VesaFormatWritesTheEdidDescriptor()
        {
            var edid = new EdidData();
            VesaFormats.GenerateVesaFormat(1920, 1080, false, 60, true).CopyTo(edid);
            // The first detailed timing descriptor is the 18 bytes that start at offset 54 of the
            // block.
            var d = edid.Block.Skip(54).Take(18).ToArray();
            // The pixel clock is stored little-endian in units of 10 kHz. Each 12-bit size takes
            // its low 8 bits from one byte and its high 4 bits from a nibble of d[4] or d[7]. The
            // horizontal blank is 160 = 2080 − 1920, and the vertical blank is 31 = 1111 − 1080.
            Assert.Equal(13800, d[0] | d[1] << 8);
            Assert.Equal(1920, d[2] | (d[4] >> 4) << 8);
            Assert.Equal(160, d[3] | (d[4] & 0x0F) << 8);
            Assert.Equal(1080, d[5] | (d[7] >> 4) << 8);
            Assert.Equal(31, d[6] | (d[7] & 0x0F) << 8);
            // d[9] holds the horizontal sync width, and the low nibble of d[10] holds the vertical
            // sync width.
            Assert.Equal(32, d[9]);
            Assert.Equal(5, d[10] & 0x0F);
            // 0x18 marks digital separate sync and 0x02 a positive horizontal sync. The
            // vertical-polarity bit 0x04 is clear, which means negative.
            Assert.Equal(0x18 | 0x02, d[17]);
            // All 128 bytes summing to 0 mod 256 shows that CopyTo rewrites the checksum byte.
            Assert.Equal(0, edid.Block.Sum(b => b) % 256);

            VesaFormats.GenerateVesaFormat(1920, 1080, true, 60).CopyTo(edid, 1);
            // Index 1 writes the second descriptor. 0x80 marks interlaced, and 0x04 without 0x02
            // gives the positive-vertical, negative-horizontal sync of normal blanking.
            Assert.Equal(0x80 | 0x18 | 0x04, edid.Block[54 + 18 + 17]);
        }

        [Fact]
        public void FactoryCatalogueListsAndFiltersTheFormats()
        {
            var catalogue = new OutputConfigFactorySortedList();
            Assert.Equal(61, catalogue.Count);
            // The keys equal the enum values in order, so there is exactly one sorted entry per
            // FactoryOutputFormat, and each entry's ID equals its key.
            Assert.Equal(Enum.GetValues(typeof(FactoryOutputFormat)).Cast<FactoryOutputFormat>().ToArray(), catalogue.Keys.ToArray());
            Assert.All(catalogue, pair => Assert.Equal((int)pair.Key, pair.Value.ID));
            // Requiring active + front porch + sync to be less than total guarantees a horizontal
            // back porch of at least 1 in every entry.
            Assert.All(catalogue.Values, c => Assert.True(c.HActive + c.HFrontPorch + c.HSyncWidth < c.HTotal, c.Name));
            Assert.Equal("640 x 480 @ 59.94Hz", catalogue.ToString(FactoryOutputFormat.VGA_59));
            Assert.Equal("1920 x 1080 @ 50Hz", catalogue.ToString(FactoryOutputFormat.p1080_50));

            catalogue.Remove(FactoryOutputFormat.VGA_50);
            // After Remove, both lookups give null instead of throwing. ResetToFactory then
            // restores all 61 entries.
            Assert.Null(catalogue[FactoryOutputFormat.VGA_50]);
            Assert.Null(catalogue.GetVallaraSupportedFormat(FactoryOutputFormat.VGA_50));
            catalogue.ResetToFactory();
            Assert.Equal(61, catalogue.Count);

            // The Vallara subset holds Lazy values for progressive formats up to 2560 x 1600 at
            // 50, 59.94 or 60 Hz. Each value is the same catalogue object, not a copy.
            var vallara = catalogue.GetVallaraSupportedFormats();
            Assert.All(vallara.Values, lazy =>
            {
                Assert.False(lazy.Value.IsInterlaced);
                Assert.InRange(lazy.Value.HActive, 0, 2560);
                Assert.InRange(lazy.Value.VActive, 0, 1600);
                Assert.Contains(lazy.Value.RefreshRate, new[] { VerticalRefreshRate.FR_50, VerticalRefreshRate.FR_59_94, VerticalRefreshRate.FR_60 });
            });
            Assert.Contains(FactoryOutputFormat.p2560x1600_59, vallara.Keys);
            Assert.DoesNotContain(FactoryOutputFormat.p1920x2160_59, vallara.Keys);
            Assert.DoesNotContain(FactoryOutputFormat.MicroTile_1x3_59, vallara.Keys);
            Assert.DoesNotContain(FactoryOutputFormat.p1080_24, vallara.Keys);
            Assert.Same(catalogue[FactoryOutputFormat.VGA_59], vallara[FactoryOutputFormat.VGA_59].Value);
        }

        [Fact]
        public void FrameLockFollowsTheFieldRateFamilies()
        {
            // 59.94-family formats, including MicroTile and Q4K, lock to NTSC, while 50 Hz formats
            // do not. Multiples also lock, such as 100 to PAL and 48 to 24. User accepts 60. 60
            // does not lock to 29.97, and 50 does not lock to 30.
            Assert.True(OutputConfigFactorySortedList.CanFrameLock(FactoryOutputFormat.VGA_59, FieldRate.NTSC));
            Assert.False(OutputConfigFactorySortedList.CanFrameLock(FactoryOutputFormat.VGA_50, FieldRate.NTSC));
            Assert.True(OutputConfigFactorySortedList.CanFrameLock(FactoryOutputFormat.MicroTile_1x3_59, FieldRate.NTSC));
            Assert.True(OutputConfigFactorySortedList.CanFrameLock(FactoryOutputFormat.p1080_Q4K_59, FieldRate.NTSC));
            Assert.True(OutputConfigFactorySortedList.CanFrameLock(VerticalRefreshRate.FR_100, FieldRate.PAL));
            Assert.False(OutputConfigFactorySortedList.CanFrameLock(VerticalRefreshRate.FR_60, FieldRate.FR_29_97));
            Assert.True(OutputConfigFactorySortedList.CanFrameLock(VerticalRefreshRate.FR_48, FieldRate.FR_24));
            Assert.True(OutputConfigFactorySortedList.CanFrameLock(VerticalRefreshRate.FR_60, FieldRate.User));
            Assert.False(OutputConfigFactorySortedList.CanFrameLock(VerticalRefreshRate.FR_50, FieldRate.FR_30));
            var catalogue = new OutputConfigFactorySortedList();
            Assert.True(OutputConfigFactorySortedList.CanFrameLock(catalogue[FactoryOutputFormat.p1080_25], FieldRate.FR_25));

            // The interlaced field rate is double the given rate, with 59.94 giving FR_119 and 25
            // giving 50, but 24 is returned unchanged.
            Assert.Equal(VerticalRefreshRate.FR_119, OutputConfigFactorySortedList.GetInterlacedFieldRate(VerticalRefreshRate.FR_59_94));
            Assert.Equal(VerticalRefreshRate.FR_50, OutputConfigFactorySortedList.GetInterlacedFieldRate(VerticalRefreshRate.FR_25));
            Assert.Equal(VerticalRefreshRate.FR_24, OutputConfigFactorySortedList.GetInterlacedFieldRate(VerticalRefreshRate.FR_24));
        }

        [Fact]
        public void RateAndPolarityConversions()
        {
            // FR_48 maps to the Vallara value 12, while FR_60 maps to its own enum value.
            Assert.Equal(12, VerticalRefreshRate.FR_48.GetVallaraValue());
            Assert.Equal((ushort)VerticalRefreshRate.FR_60, VerticalRefreshRate.FR_60.GetVallaraValue());
            Assert.Equal(EdidPolarity.Positive, SyncPolarity.Positive.ToEdidPolarity());
            Assert.Equal(EdidPolarity.Negative, SyncPolarity.Negative.ToEdidPolarity());
            // A polarity value outside the defined ones throws an ArgumentException.
            Assert.Throws<ArgumentException>(() => ((SyncPolarity)7).ToEdidPolarity());
            Assert.Equal(59.94f, VerticalRefreshRate.FR_59_94.ToFloat());
            Assert.Equal(120f, VerticalRefreshRate.FR_120.ToFloat());
        }

        [Fact]
        public void VersionIsParsedFromTheFolderName()
        {
            int major, minor, build;
            // The version is read after the underscore, and a missing build number gives 0. A name
            // without a version gives all zeros.
            VersionPathUtility.ParseVersionFromString("IMAGIOLEX_1.5", out major, out minor, out build);
            Assert.Equal(new[] { 1, 5, 0 }, new[] { major, minor, build });
            VersionPathUtility.ParseVersionFromString("APP_1.2.3", out major, out minor, out build);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { major, minor, build });
            VersionPathUtility.ParseVersionFromString("Debug", out major, out minor, out build);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { major, minor, build });

            // The tests run from a folder without a version, so the application counts as never updated.
            Assert.Equal("0.0.0", VersionPathUtility.GetLocalVersion());
            // With no local version, a required version of 2.0.0 still reports that no update is
            // needed.
            Assert.False(VersionPathUtility.IsUpdateRequired(2, 0, 0));
        }
    }
}
