using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Calrevel.Common;
using Calrevel.Diagnostics;

namespace Calrevel.Drawing
{
	/// <summary>
	/// Draws a transparent 32bpp ARGB overlay holding blend ramps along enabled edges and a
	/// black-level region inside them, using the current Blend and Rotation.
	/// </summary>
	public class BlendImageGenerator
	{
		#region Properties

		/// <summary>
		/// Gets or sets the blend to use when drawing the blend edges.
		/// </summary>
		public BlendData Blend
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the rotation angle to use when drawing the blend edges.
		/// </summary>
		public RotationAngle Rotation
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets whether or not the alpha should be inverted in the output image.
		/// </summary>
		public bool InvertAlpha
		{
			get;
			set;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a new BlendImageGenerator object.
		/// </summary>
		public BlendImageGenerator() { }

		/// <summary>
		/// Constructs a new BlendImageGenerator with the given parameters.
		/// </summary>
		/// <param name="blend">The blend to use when generating the blend image.</param>
		/// <param name="rotation">The rotation angle to use when generating the blend image.</param>
		public BlendImageGenerator(BlendData blend, RotationAngle rotation)
		{
			Blend = blend;
			Rotation = rotation;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Generates a (transparent) blend image with the indicated dimensions and components.
		/// </summary>
		/// <param name="width">The width of the blend image.</param>
		/// <param name="height">The height of the blend image.</param>
		/// <param name="options">The elements to draw into the blend image.</param>
		/// <returns>A transparent blend image with the specified size and elements.</returns>
		public Bitmap Generate(int width, int height, BlendImageOptions options)
		{
			//
			// Both blend and black level drawing take the BlendData selected in the constructor.
			//

			// If no blend data or invalid dimensions …
			if (Blend == null || width <= 0 || height <= 0)
				return null;

			// The bitmap is kept outside the try so the catch can dispose it; any drawing failure
			// returns null instead of a partly drawn image.
			Bitmap image = null;
			try
			{
				// Create a default image.
				image = new Bitmap(width, height, PixelFormat.Format32bppArgb);

				// All pixels in image are transparent.
				image.MakeTransparent();

				//
				// Generate the blend grayscale image.
				//

				if ((options & BlendImageOptions.Blend) > 0)
					GenerateBlend(image);

				//
				// Generate the black level grayscale image.
				//

				if ((options & BlendImageOptions.BlackLevel) > 0)
					GenerateBlackLevel(image);

				// Blend ramps are drawn before the black level, and the black-level fill uses
				// SourceCopy, so it overwrites ramp pixels wherever the two overlap.
				return image;
			}
			catch (Exception ex)
			{
				if (image != null)
				{
					image.Dispose();
					image = null;
				}

				TraceQueue.Trace("Exception generating blend image: " + ex.Message, TracingLevel.Warning, this);

				return null;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Each enabled edge with a positive BlendSize gets BlendSize lines, one per pixel of
		/// depth, running from the outer border inward.
		/// </summary>
		protected void GenerateBlend(Bitmap bitmap)
		{
			if (Blend == null)
				return;
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				// For each edge in the blend …
				foreach (OutputEdge blendEdge in Enum.GetValues(typeof(OutputEdge)))
				{
					BlendEdge edge =
						Blend.GetEdge(blendEdge, Rotation);

					if (edge != null &&
						edge.IsBlendEnabled &&
						edge.BlendSize > 0)
					{
						// Table size and curve size are both BlendSize, so every entry lies on the
						// curve and none is clamped to the 255 maximum.
						ushort[] table = GetTable(
							Blend.BlendCalcType,
							edge.BlendSize,
							edge.BlendSize,
							255,
							edge.GammaControl1,
							edge.BezierControl1,
							edge.BezierControl2,
							edge.VelocityControl1,
							edge.VelocityControl2,
							true
						);

						// Draw the ramps on top of the exsiting images per the specified edge.
						graphics.CompositingMode = CompositingMode.SourceCopy;

						// Fill in the ramp pixel values.
						for (int offset = 0; offset < table.Length; offset++)
						{
							// Normal alpha the ramp from 255 to zero.
							byte ramp = (byte)table[offset];

							// If the alpha should be inverted …
							if (InvertAlpha)
								ramp = (byte)(255 - ramp);

							// Only alpha carries the ramp; the colour stays black, and SourceCopy
							// replaces pixels so overlapping corners keep the last edge drawn.
							Color color = Color.FromArgb(ramp, 0, 0, 0);

							// Translate the point to the appropriate corner of the image given the edge in which to translate.
							Point startPoint,
								endPoint;

							TranslatePoint(
								blendEdge,
								offset,
								bitmap.Width,
								bitmap.Height,
								out startPoint,
								out endPoint
							);

							// Draw the line between the start and end points with the color for this offset.
							if (startPoint == endPoint)
							{
								// Handle case for 1-pixel dot.
								bitmap.SetPixel(startPoint.X, startPoint.Y, color);
							}
							else
							{
								// A fresh Pen is made per line because the colour changes with
								// every offset; this costs one GDI+ object per pixel row.
								using (Pen pen = new Pen(color))
									graphics.DrawLine(pen, startPoint, endPoint);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps an offset to a full-length line parallel to the given edge, with offset 0 lying on
		/// the outermost row or column. For example, Right with width 100 and offset 0 gives x =
		/// 99.
		/// </summary>
		protected void TranslatePoint(OutputEdge edge,
										int offset,
										int imageWidth,
										int imageHeight,
										out Point startPoint,
										out Point endPoint)
		{
			if (edge == OutputEdge.Left)
			{
				// Adjust the point to be on the left edge.
				startPoint = new Point(offset, 0);
				endPoint = new Point(offset, imageHeight - 1);
			}
			else if (edge == OutputEdge.Right)
			{
				// Adjust the point to be on the right edge.
				startPoint = new Point(imageWidth - offset - 1, 0);
				endPoint = new Point(imageWidth - offset - 1, imageHeight - 1);
			}
			else if (edge == OutputEdge.Top)
			{
				// Adjust the point to be on the top edge.
				startPoint = new Point(0, offset);
				endPoint = new Point(imageWidth - 1, offset);
			}
			else if (edge == OutputEdge.Bottom)
			{
				// Adjust the point to be on the bottom edge.
				startPoint = new Point(0, imageHeight - offset - 1);
				endPoint = new Point(imageWidth - 1, imageHeight - offset - 1);
			}
			else
			{
				// Edges outside the four named values give a single point at the origin, and the
				// caller then draws that as one pixel.
				startPoint = Point.Empty;
				endPoint = Point.Empty;
			}
		}

		/// <summary>
		/// Fills the area inside the enabled blend zones with the black level, then draws each
		/// edge's black-level ramp clipped to that area. Every edge returned by GetEdge is
		/// dereferenced without a null check.
		/// </summary>
		protected void GenerateBlackLevel(Bitmap bitmap)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.CompositingMode = CompositingMode.SourceCopy;

				BlendEdge topEdge = Blend.GetEdge(OutputEdge.Top, Rotation);
				BlendEdge leftEdge = Blend.GetEdge(OutputEdge.Left, Rotation);
				BlendEdge rightEdge = Blend.GetEdge(OutputEdge.Right, Rotation);
				BlendEdge bottomEdge = Blend.GetEdge(OutputEdge.Bottom, Rotation);

				// Fill in the whole image with the black level (black) color.
				Rectangle bounds = new Rectangle
				{
					X = leftEdge.IsBlendEnabled ? leftEdge.BlendSize : 0,
					Y = topEdge.IsBlendEnabled ? topEdge.BlendSize : 0,
					Width = bitmap.Width - (rightEdge.IsBlendEnabled ? rightEdge.BlendSize : 0),
					Height = bitmap.Height - (bottomEdge.IsBlendEnabled ? bottomEdge.BlendSize : 0)
				};

				// Adjust bounds to be within the exclusion region to avoid drawing in the blend area.
				bounds.Width -= bounds.X;
				// The right and bottom values hold far coordinates until here. For example, width
				// 1920 with left 200 and right 300 gives X = 200 and Width = 1420.
				bounds.Height -= bounds.Y;

				// Adjust the black level if it exceeds 100%.
				if (Blend.BlackLevel > 100)
					Blend.BlackLevel = 100;

				// Compute black level value with black level percentage applied (assuming 255 limit).
				int blackLevel = (int)Math.Round(Blend.BlackLevel / 100f * 255f);

				// Fill in the exclusion region.
				byte alpha = (byte)(InvertAlpha ? 0 : 255);

				// Color the exclusion region with the black level.
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, blackLevel, blackLevel, blackLevel)))
					graphics.FillRectangle(brush, bounds);

				// For each edge in the blend …
				foreach (OutputEdge edgeOption in Enum.GetValues(typeof(OutputEdge)))
				{
					BlendEdge edge = Blend.GetEdge(edgeOption, Rotation);

					// A ramp end at or before its start gives a size of zero or less, and that
					// edge is skipped.
					int blackLevelRampSize = (edge.BlackLevelRampEnd - edge.BlackLevelRampStart);

					// If the edge has a black level ramp …
					if (edge.IsBlackLevelEnabled && blackLevelRampSize > 0)
					{
						// In this table index / tableSize equals index / curveSize, because both
						// sizes are the same. The curve rises from 0 to blackLevel, shaped by the
						// two round controls.
						ushort[] table = GetTable(
							BlendCalculations.Bezier,
							blackLevelRampSize,
							blackLevelRampSize,
							blackLevel,
							0f,
							edge.BlackLevelRampRound1,
							edge.BlackLevelRampRound2,
							0f,
							0f,
							false
						);

						// Fill in the ramp pixel values.
						for (int offset = 0; offset < blackLevelRampSize; offset++)
						{
							// Compute the start point in which the line starts.
							Point startPoint,
								endPoint;

							if (edgeOption == OutputEdge.Left)
							{
								startPoint = new Point(edge.BlackLevelRampStart + offset, bounds.Top);
								endPoint = new Point(edge.BlackLevelRampStart + offset, bounds.Bottom - 1);
							}
							else if (edgeOption == OutputEdge.Top)
							{
								startPoint = new Point(bounds.Left, edge.BlackLevelRampStart + offset);
								endPoint = new Point(bounds.Right - 1, edge.BlackLevelRampStart + offset);
							}
							else if (edgeOption == OutputEdge.Right)
							{
								// The right and bottom ramps are measured back from the last
								// column and row, so offset 0 with a start of 0 is the edge pixel.
								startPoint = new Point(bitmap.Width - 1 - edge.BlackLevelRampStart - offset, bounds.Top);
								endPoint = new Point(bitmap.Width - 1 - edge.BlackLevelRampStart - offset, bounds.Bottom - 1);
							}
							else if (edgeOption == OutputEdge.Bottom)
							{
								startPoint = new Point(bounds.Left, bitmap.Height - 1 - edge.BlackLevelRampStart - offset);
								endPoint = new Point(bounds.Right - 1, bitmap.Height - 1 - edge.BlackLevelRampStart - offset);
							}
							else
								continue;

							// Compute the color value given the table index.
							byte value = (byte)table[offset];
							// Alpha is 255, or 0 when inverted, so the black level is carried by
							// RGB while the blend ramps are carried by alpha.
							Color color = Color.FromArgb(alpha, value, value, value);

							// Draw the line between the start and end points with the color for this offset.
							if (startPoint == endPoint)
							{
								// Handle case for 1-pixel dot.
								bitmap.SetPixel(startPoint.X, startPoint.Y, color);
							}
							else
							{
								using (Pen pen = new Pen(color))
									graphics.DrawLine(pen, startPoint, endPoint);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a lookup table of tableSize entries. Entries below curveSize follow the chosen
		/// curve scaled to maxValue, and the rest are clamped to maxValue. Each entry is rounded to
		/// an integer.
		/// </summary>
		protected ushort[] GetTable(BlendCalculations calcType,
										int tableSize,
										int curveSize,
										float maxValue,
										float gamma,
										float bezier1,
										float bezier2,
										float velocity1,
										float velocity2,
										bool blend)
		{
			// Compute a table with the given parameters.
			ushort[] table = new ushort[tableSize];

			float t = 0,
				scale = maxValue,
				index2 = 0;

			for (int index = 0; index < tableSize; index++)
			{
				// If within the curve region …
				if (index < curveSize)
				{
					// Compute the scaling factor.
					if (blend)
						t = (float)index / curveSize;
					else
						t = (float)index / tableSize;

					// If the curve is a Bezier …
					if (calcType == BlendCalculations.Bezier)
						index2 = Transforms.Bezier(t, 0, bezier1 * scale, bezier2 * scale, scale);
					else if (calcType == BlendCalculations.Gamma)
					{
						// Blend gamma is mirrored as scale - Gamma(1 - t), so the ramp begins at 0
						// at t = 0 and climbs toward scale.
						if (blend)
							index2 = (scale - Transforms.Gamma(1.0f - t, gamma, scale));
						else
							index2 = (float)Transforms.Gamma(t, gamma, scale);
					}
					else if (calcType == BlendCalculations.Velocity)
						index2 = (scale - (float)Transforms.Velocity(1.0f - t, velocity1, velocity2, 0, scale, tableSize));
				}
				else
					index2 = scale;

				// Set the value in the table, adjusting for the range of table values.
				table[index] = (ushort)Math.Round(index2);
			}

			return table;
		}

		#endregion
	}
}
