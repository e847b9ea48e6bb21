// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// A small picture of the scope screen: graticule, traces, mask regions and texts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ScopeSim
{
    /// <summary>A waveform on the screen with its horizontal and vertical range and centre.</summary>
    public sealed class Trace
    {
        public Waveform Wave;
        public Color Color;
        public double HRange, HCenter, VRange, VCenter;

        public PointF Point(double time, double value)
        {
            double f = Math.Max(-0.05, Math.Min(1.05, (value - VCenter) / VRange + 0.5));
            return new PointF((float)(((time - HCenter) / HRange + 0.5) * (ScreenImage.Width - 1)), (float)(ScreenImage.Top + (1 - f) * (ScreenImage.Height - ScreenImage.Top - 1)));
        }
    }

    public static class ScreenImage
    {
        public const int Width = 640, Height = 400, Top = 24;

        /// <summary>Draws the screen (mask regions over the first trace when showMask) and encodes it as GIF, PNG, BMP, JPG or TIF.</summary>
        public static byte[] Render(List<Trace> traces, MaskTest mask, bool showMask, List<string> texts, bool invert, string format)
        {
            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Pen grid = new Pen(invert ? Color.Gray : Color.FromArgb(90, 90, 90)))
                {
                    g.Clear(invert ? Color.White : Color.Black);
                    for (int i = 0; i <= 10; i++)
                        g.DrawLine(grid, i * (Width - 1) / 10, Top, i * (Width - 1) / 10, Height - 1);
                    for (int i = 0; i <= 8; i++)
                        g.DrawLine(grid, 0, Top + i * (Height - Top - 1) / 8, Width - 1, Top + i * (Height - Top - 1) / 8);
                    if (showMask && traces.Count > 0)
                        DrawMask(g, traces[0], mask, invert);
                    foreach (Trace t in traces)
                        DrawTrace(g, t);
                    try
                    {
                        using (Font font = new Font(FontFamily.GenericSansSerif, 9f))
                            g.DrawString(string.Join("   ", texts.ToArray()), font, invert ? Brushes.Black : Brushes.White, 4, 4);
                    }
                    catch (Exception)
                    {
                        // No fonts on this machine: the picture goes without its texts.
                    }
                }
                ImageFormat imageFormat = format == "GIF" ? ImageFormat.Gif : format.StartsWith("BMP") ? ImageFormat.Bmp
                    : format.StartsWith("JP") ? ImageFormat.Jpeg : format.StartsWith("TIF") ? ImageFormat.Tiff : ImageFormat.Png;
                using (MemoryStream ms = new MemoryStream())
                {
                    bitmap.Save(ms, imageFormat);
                    return ms.ToArray();
                }
            }
        }

        static void DrawTrace(Graphics g, Trace t)
        {
            List<PointF> points = new List<PointF>();
            for (int i = 0; t.HRange > 0 && t.VRange > 0 && i < t.Wave.Count; i += Math.Max(1, t.Wave.Count / (4 * Width)))
                if (!double.IsNaN(t.Wave.Y[i]))
                    points.Add(t.Point(t.Wave.Time(i), t.Wave.Y[i]));
            using (Pen pen = new Pen(t.Color))
                if (points.Count > 1)
                    g.DrawLines(pen, points.ToArray());
        }

        static void DrawMask(Graphics g, Trace t, MaskTest mask, bool invert)
        {
            double h = mask.Y2 - mask.Y1, start = t.HCenter - t.HRange / 2;
            if (mask.XDelta <= 0 || t.HRange / mask.XDelta > 200 || t.VRange <= 0)
                return;
            double[] hexagon = { 0.2, 0.5, 0.35, 0.25, 0.65, 0.25, 0.8, 0.5, 0.65, 0.75, 0.35, 0.75 };
            using (Brush brush = new SolidBrush(invert ? Color.LightGray : Color.FromArgb(60, 60, 140)))
            {
                float above = t.Point(start, mask.Y1 + 1.25 * h).Y, below = t.Point(start, mask.Y1 - 0.25 * h).Y;
                g.FillRectangle(brush, 0, Top, Width, Math.Max(0, above - Top));
                g.FillRectangle(brush, 0, below, Width, Math.Max(0, Height - below));
                for (double x0 = mask.X1 + Math.Floor((start - mask.X1) / mask.XDelta) * mask.XDelta; x0 < start + t.HRange; x0 += mask.XDelta)
                {
                    PointF[] poly = new PointF[6];
                    for (int i = 0; i < 6; i++)
                        poly[i] = t.Point(x0 + hexagon[2 * i] * mask.XDelta, mask.Y1 + hexagon[2 * i + 1] * h);
                    g.FillPolygon(brush, poly);
                }
            }
        }
    }
}
