using System;
using System.Globalization;

namespace RalroTra
{
    /// <summary>
    /// Analysis shown on the oscilloscope's display, the Infiniium way. ShowWorstInContext finds the
    /// worst (largest or smallest) value of the measurement trend (the jitter trend, waveform source
    /// MTRend, that plots each measured value at the time it was measured) and shows it in context:
    /// the zoom window is centred on the time of that value and marker 1 is put on it.
    /// </summary>
    public static class AnalysisFunctions
    {
        // The scope answers 9.99999E+37 where there is no value (holes in the trend).
        private const double NOT_MEASURED = 9.9e37;

        /// <summary>The connection to the oscilloscope that the functions work on.</summary>
        public static Sicl IO;

        /// <summary>
        /// Zooms to the worst value of the measurement trend and marks it, keeping the width of the
        /// zoom window. type: "MAX" for the largest value, "MIN" for the smallest.
        /// </summary>
        public static void ShowWorstInContext(string type)
        {
            mShowWorstInContext(type, double.NaN);
        }

        /// <summary>
        /// Zooms to the worst value of the measurement trend and marks it, with numUI unit intervals
        /// of ui seconds each in the zoom window. type: "MAX" for the largest value, "MIN" for the smallest.
        /// </summary>
        public static void ShowWorstInContext(string type, double ui, double numUI)
        {
            if (!(ui > 0) || !(numUI > 0))
            {
                throw new ArgumentOutOfRangeException("ui", "The unit interval (" + ui + " s) and the number of unit intervals to show (" +
                    numUI + ") must both be greater than 0.");
            }
            mShowWorstInContext(type, ui * numUI);
        }

        private static void mShowWorstInContext(string type, double zoomRange)
        {
            bool findMax = mIsMax(type);
            if (IO == null)
            {
                throw new InvalidOperationException("AnalysisFunctions.IO: no connection to the oscilloscope has been given.");
            }

            // Hold the record that is analysed, so that the zoomed view shows it.
            IO.Output(":STOP");
            IO.Output(":MEASure:JITTer:TRENd ON");

            double time, value;
            string oldSource = IO.Query(":WAVeform:SOURce?");
            string oldFormat = IO.Query(":WAVeform:FORMat?");
            try
            {
                IO.Output(":WAVeform:SOURce MTRend");
                IO.Output(":WAVeform:FORMat ASCii");
                double xIncrement = IO.QueryDouble(":WAVeform:XINCrement?");
                double xOrigin = IO.QueryDouble(":WAVeform:XORigin?");
                string data = IO.Query(":WAVeform:DATA?");

                int index = mFindWorst(data, findMax, out value);
                if (index < 0)
                {
                    throw new InvalidOperationException("The oscilloscope's measurement trend holds no values, so there is no " +
                        type.Trim().ToUpper() + " to show. Make sure a measurement is on and has measured the signal.");
                }
                time = xOrigin + index * xIncrement;
            }
            finally
            {
                IO.Output(":WAVeform:SOURce " + oldSource.Trim());
                IO.Output(":WAVeform:FORMat " + oldFormat.Trim());
            }

            if (double.IsNaN(zoomRange))
            {
                zoomRange = IO.QueryDouble(":TIMebase:WINDow:RANGe?");
            }
            IO.Output(":TIMebase:WINDow:RANGe " + mFormat(zoomRange));
            IO.Output(":TIMebase:WINDow:POSition " + mFormat(time));
            IO.Output(":TIMebase:VIEW WINDow");

            IO.Output(":MARKer:MODE MANual");
            IO.Output(":MARKer:X1Y1source MTRend");
            IO.Output(":MARKer:X1Position " + mFormat(time));
            IO.Output(":MARKer:Y1Position " + mFormat(value));
        }

        private static bool mIsMax(string type)
        {
            string kind = (type ?? string.Empty).Trim().ToUpper();
            if (kind == "MAX")
            {
                return true;
            }
            if (kind == "MIN")
            {
                return false;
            }
            throw new ArgumentException("The worst value to show must be MAX or MIN, not '" + type + "'.", "type");
        }

        // The index of the largest (or smallest) value in the ASCII waveform data; -1 when there is none.
        private static int mFindWorst(string data, bool findMax, out double worst)
        {
            int worstIndex = -1;
            worst = double.NaN;
            string[] values = data.Split(',');
            for (int i = 0; i < values.Length; i++)
            {
                double v;
                if (!double.TryParse(values[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ||
                    double.IsNaN(v) || Math.Abs(v) >= NOT_MEASURED)
                {
                    continue;
                }
                if (worstIndex < 0 || (findMax ? v > worst : v < worst))
                {
                    worstIndex = i;
                    worst = v;
                }
            }
            return worstIndex;
        }

        private static string mFormat(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
