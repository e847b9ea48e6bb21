// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// A small picture of the scope screen: graticule, traces, mask and annotations.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ScopeSim
{
    public sealed class Trace
    {
        public Waveform Wave;
        public Color Color;
        public double HRange;
        public double HCenter;
        public double VRange;
        public double VCenter;
    }

    public static class ScreenImage
    {
        const int Width = 640;
        const int Height = 400;
        const int Top = 24;

        /// <summary>Draws the screen and encodes it as GIF, PNG, BMP, JPG or TIF (PNG for anything else).</summary>
        public static byte[] Render(List<Trace> traces, MaskTest mask, bool showMask, List<string> texts, bool invert, string format)
        {
            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    Color back = invert ? Color.White : Color.Black;
                    Color grid = invert ? Color.Gray : Color.FromArgb(90, 90, 90);
                    g.Clear(back);
                    int plotHeight = Height - Top;
                    using (Pen pen = new Pen(grid))
                    {
                        for (int i = 0; i <= 10; i++)
                        {
                            g.DrawLine(pen, i * (Width - 1) / 10, Top, i * (Width - 1) / 10, Height - 1);
                        }
                        for (int i = 0; i <= 8; i++)
                        {
                            g.DrawLine(pen, 0, Top + i * (plotHeight - 1) / 8, Width - 1, Top + i * (plotHeight - 1) / 8);
                        }
                    }
                    foreach (Trace t in traces)
                    {
                        if (showMask && t == traces[0])
                        {
                            DrawMask(g, t, mask, invert);
                        }
                        DrawTrace(g, t, plotHeight);
                    }
                    try
                    {
                        using (Font font = new Font(FontFamily.GenericSansSerif, 9f))
                        using (Brush brush = new SolidBrush(invert ? Color.Black : Color.White))
                        {
                            g.DrawString(string.Join("   ", texts.ToArray()), font, brush, 4, 4);
                        }
                    }
                    catch (Exception)
                    {
                        // No fonts on this machine: the picture goes without text.
                    }
                }
                ImageFormat imageFormat = ImageFormat.Png;
                switch (format)
                {
                    case "GIF": imageFormat = ImageFormat.Gif; break;
                    case "BMP": imageFormat = ImageFormat.Bmp; break;
                    case "JPG":
                    case "JPEG": imageFormat = ImageFormat.Jpeg; break;
                    case "TIF":
                    case "TIFF": imageFormat = ImageFormat.Tiff; break;
                }
                using (MemoryStream ms = new MemoryStream())
                {
                    bitmap.Save(ms, imageFormat);
                    return ms.ToArray();
                }
            }
        }

        static float X(Trace t, double time)
        {
            return (float)((time - (t.HCenter - t.HRange / 2)) / t.HRange * (Width - 1));
        }

        static float Y(Trace t, double value, int plotHeight)
        {
            double f = (value - (t.VCenter - t.VRange / 2)) / t.VRange;
            f = Math.Max(-0.05, Math.Min(1.05, f));
            return (float)(Top + (1 - f) * (plotHeight - 1));
        }

        static void DrawTrace(Graphics g, Trace t, int plotHeight)
        {
            if (t.HRange <= 0 || t.VRange <= 0)
            {
                return;
            }
            List<PointF> points = new List<PointF>();
            int step = Math.Max(1, t.Wave.Count / (4 * Width));
            using (Pen pen = new Pen(t.Color))
            {
                for (int i = 0; i < t.Wave.Count; i += step)
                {
                    if (double.IsNaN(t.Wave.Y[i]))
                    {
                        continue;
                    }
                    points.Add(new PointF(X(t, t.Wave.Time(i)), Y(t, t.Wave.Y[i], plotHeight)));
                }
                if (points.Count > 1)
                {
                    g.DrawLines(pen, points.ToArray());
                }
            }
        }

        static void DrawMask(Graphics g, Trace t, MaskTest mask, bool invert)
        {
            if (mask.XDelta <= 0 || t.HRange / mask.XDelta > 200)
            {
                return;
            }
            int plotHeight = Height - Top;
            double h = mask.Y2 - mask.Y1;
            double[,] hexagon = { { 0.2, 0.5 }, { 0.35, 0.25 }, { 0.65, 0.25 }, { 0.8, 0.5 }, { 0.65, 0.75 }, { 0.35, 0.75 } };
            using (Brush brush = new SolidBrush(invert ? Color.LightGray : Color.FromArgb(60, 60, 140)))
            {
                float above = Y(t, mask.Y1 + 1.25 * h, plotHeight);
                float below = Y(t, mask.Y1 - 0.25 * h, plotHeight);
                g.FillRectangle(brush, 0, Top, Width, Math.Max(0, above - Top));
                g.FillRectangle(brush, 0, below, Width, Math.Max(0, Height - below));
                double start = t.HCenter - t.HRange / 2;
                double k = Math.Floor((start - mask.X1) / mask.XDelta);
                for (double x0 = mask.X1 + k * mask.XDelta; x0 < start + t.HRange; x0 += mask.XDelta)
                {
                    PointF[] poly = new PointF[6];
                    for (int i = 0; i < 6; i++)
                    {
                        poly[i] = new PointF(X(t, x0 + hexagon[i, 0] * mask.XDelta), Y(t, mask.Y1 + hexagon[i, 1] * h, plotHeight));
                    }
                    g.FillPolygon(brush, poly);
                }
            }
        }
    }
}
