/*
 * Checks that the blend image generator turns an edge blend into an alpha ramp or a grey
 * black-level fill, turned with the output rotation. It also checks that the Transforms curve
 * helpers return their end values. LeftBlend builds the single configuration that all the image
 * checks share.
 */
using System.Drawing;
using Calrevel.Common;
using Calrevel.Drawing;
using Xunit;

namespace Calrevel.Tests
{
    public class CoreDrawingTests
    {
        /// <summary>
        /// Only the left edge is enabled: a Bezier ramp of size pixels with control points at 0.33
        /// and 0.67, and a black level of 50.
        /// </summary>
        static BlendData LeftBlend(int size)
        {
            var blend = new BlendData { BlendCalcType = BlendCalculations.Bezier, BlackLevel = 50 };
            var left = blend.GetEdge(OutputEdge.Left, RotationAngle.Rotate0);
            left.IsBlendEnabled = true;
            left.BlendSize = size;
            left.BezierControl1 = 0.33f;
            left.BezierControl2 = 0.67f;
            return blend;
        }

        [Fact]
        public void BlendImageRampsAlphaAcrossTheBlendAndFillsTheBlackLevel()
        {
            // With no blend data, or with a width of zero, the generator returns null instead of
            // an image.
            Assert.Null(new BlendImageGenerator().Generate(100, 50, BlendImageOptions.Blend));
            Assert.Null(new BlendImageGenerator(LeftBlend(10), RotationAngle.Rotate0).Generate(0, 50, BlendImageOptions.Blend));

            using (var image = new BlendImageGenerator(LeftBlend(10), RotationAngle.Rotate0).Generate(100, 50, BlendImageOptions.Blend))
            {
                // The ramp starts fully transparent at x 0 and rises in every column up to x 9.
                // Column 10, just past the 10-pixel blend, is transparent again.
                Assert.Equal(0, image.GetPixel(0, 25).A);
                for (int x = 1; x < 10; x++)
                    Assert.True(image.GetPixel(x, 25).A > image.GetPixel(x - 1, 25).A);
                Assert.True(image.GetPixel(9, 49).A > 200);
                Assert.Equal(0, image.GetPixel(10, 25).A);
            }

            // Turned by 90 degrees the configured left edge lies along the top.
            using (var image = new BlendImageGenerator(LeftBlend(10), RotationAngle.Rotate90).Generate(100, 50, BlendImageOptions.Blend))
            {
                Assert.True(image.GetPixel(50, 9).A > 200);
                Assert.Equal(0, image.GetPixel(5, 25).A);
            }

            // In BlackLevel mode every pixel outside the blend strip is opaque grey 128, while the
            // strip itself stays transparent.
            using (var image = new BlendImageGenerator(LeftBlend(10), RotationAngle.Rotate0).Generate(100, 50, BlendImageOptions.BlackLevel))
            {
                Assert.Equal(Color.FromArgb(255, 128, 128, 128), image.GetPixel(10, 0));
                Assert.Equal(Color.FromArgb(255, 128, 128, 128), image.GetPixel(99, 49));
                Assert.Equal(0, image.GetPixel(5, 25).A);
            }
        }

        [Fact]
        public void TransformsMeetTheirEndPoints()
        {
            // Bezier returns its first point at t 0 and its last at t 1. Gamma maps 0 to 0 and 1
            // to the given maximum.
            Assert.Equal(2f, Transforms.Bezier(0, 2, 5, 7, 9));
            Assert.Equal(9f, Transforms.Bezier(1, 2, 5, 7, 9));
            Assert.Equal(0f, Transforms.Gamma(0, 2.2f, 255));
            Assert.Equal(255f, Transforms.Gamma(1, 2.2f, 255), 3);
            // Below the 0.018 toe the curve is a straight line.
            Assert.Equal(2 * Transforms.Gamma(0.005f, 2.2f, 1000), Transforms.Gamma(0.01f, 2.2f, 1000), 0);
            // The linear toe meets the power curve at the 0.018 break.
            Assert.Equal(Transforms.Gamma(0.018f, 2.2f, 1000), Transforms.Gamma(0.0179f, 2.2f, 1000), 2);
            Assert.Equal(0f, Transforms.Ease(0, 0.2f, 0.2f));
            // With equal ease lengths the midpoint 0.5 maps to itself. With both lengths zero,
            // Ease is the identity, so 0.3 gives 0.3.
            Assert.Equal(0.5f, Transforms.Ease(0.5f, 0.2f, 0.2f), 4);
            Assert.Equal(1f, Transforms.Ease(1, 0.2f, 0.2f));
            Assert.Equal(0.3f, Transforms.Ease(0.3f, 0, 0));
            // Velocity starts at its start value 10 and ends at 90. Hermite gives 3 at 0 and 5 at
            // 1. Linear at 0.25 between 4 and 6 is 4 + 0.25 × 2 = 4.5.
            Assert.Equal(10f, Transforms.Velocity(0, 0.25f, 0.25f, 10, 90, 100));
            Assert.Equal(90f, Transforms.Velocity(1, 0.25f, 0.25f, 10, 90, 100), 3);
            Assert.Equal(3f, Transforms.Hermite(0, 0, 0, 0, 1, 3, 5, 7));
            Assert.Equal(5f, Transforms.Hermite(1, 0, 0, 0, 1, 3, 5, 7));
            Assert.Equal(4.5f, Transforms.Linear(0.25f, 4, 6));
        }
    }
}
