/*
 * Builds a text table of the horizontal and vertical scale settings of each displayed oscilloscope
 * waveform by sending SCPI queries through the Sicl object passed to MakeCaption. MakeCaption
 * stores that object in mIo, and the private row builders read it from there, so they rely on
 * MakeCaption having set it first. When the timebase view reports a zoom window, the main and
 * window scales are read once and their ratio and the window position are kept in fields. The
 * channel, function and memory rows are then emitted twice, first for the upper window and then
 * for the lower window. Each row is padded into columns matching the header titles, and jitter
 * rows are appended last.
 */
using System;
using System.Windows.Forms;

namespace RalroTra.Utilities
{
    public class SignalScales
    {
        #region Private Variables

        /// <summary>
        /// Stays NaN until MakeCaption sees window mode; only lower-window rows read it, and those
        /// are built only in that mode.
        /// </summary>
        private double mChannelDelayPosition = double.NaN;
        /// <summary>
        /// Window scale divided by main scale, e.g. 1e-8 / 1e-6 = 0.01; function and memory rows
        /// multiply their per-division scale by it for the lower window.
        /// </summary>
        private double mChannelScaleMainDelayRatio = double.NaN;
        private Sicl mIo = null;

        #endregion

        #region Caption Constructing Constant

        // Strings for constructing caption
        private const string HorizontalPositionColumnTitle =
            "Position    ";
        /// <summary>
        /// The length of each title sets the pad width of its column in every row, so changing a
        /// title's spacing changes the table layout.
        /// </summary>
        private const string HorizontalScaleColumnTitle =
            "Horiz Scale  ";
        private const string SourceColumnTitle =
            "Source        ";
        private const string VerticalOffsetColumnTitle =
            "Offset";
        private const string VerticalScaleColumnTitle =
            "Vertical Scale  ";


        #endregion

        #region public Interface

        /// <summary>
        /// Returns the header lines followed by one line per displayed source; if the window view
        /// is on, the table has an upper and a lower section.
        /// </summary>
        public string MakeCaption(Sicl io)
        {
            mIo = io;
            string captionString =
                "Scales --------------------------------------------------------\n" +
                SourceColumnTitle +
                HorizontalScaleColumnTitle +
                HorizontalPositionColumnTitle +
                VerticalScaleColumnTitle +
                VerticalOffsetColumnTitle +
                "\n";

            string timebaseMode = io.Query("TIMEBASE:VIEW?");
            // The reply ends with a newline, which must be removed or the comparison with "wind"
            // would never match.
            timebaseMode = timebaseMode.TrimEnd('\n');

            // The comparison ignores case, so a reply of "WIND" also selects the two-window
            // layout.
            bool isDelayedWindowEnabled = 0 == String.Compare(timebaseMode, "wind", true);

            if (isDelayedWindowEnabled)
            {
                // Read values from Main Window, because they might be different from acq windows.
                captionString += "(upper window)\n";
                // Read timebase values and keep ratios
                double mainScale = mIo.QueryDouble(":TIM:SCALE?");
                double mainDelayScale = mIo.QueryDouble(":TIM:WIND:SCALE?");
                mChannelScaleMainDelayRatio = mainDelayScale / mainScale;
                mChannelDelayPosition = mIo.QueryDouble(":TIM:WIND:POS?");
            }

            // Upper-window rows: channels use the main timebase, while functions and memories use
            // their own horizontal settings.
            captionString += mMakeChannelStrings(false);
            captionString += mMakeFunctionStrings(false);
            captionString += mMakeMemoryStrings(false);

            // Lower-window rows can only be built here, after the ratio and position fields were
            // filled above.
            if (isDelayedWindowEnabled)
            {
                captionString += "(lower window)\n";
                captionString += mMakeChannelStrings(true);
                captionString += mMakeFunctionStrings(true);
                captionString += mMakeMemoryStrings(true);
            }

            // Compute JitterInfo, if any option is licensed.
            captionString += mMakeJitterInfoStrings();

            return captionString;
        }

        private string mMakeChannelStrings(bool measureInDelayWindow)
        {
            string channelString = string.Empty;

            // The channel count is fetched through Utils on every loop test, and channels are
            // numbered from 1, so the loop covers CHAN1 to CHANn.
            for (int i = 0; i < Utils.GetScopeCapabilities(mIo).NChans; i++)
            {
                // Clears the instrument error queue before each channel's queries.
                mIo.ClearErrorQueue();
                string fullScopeChannelName = "CHAN" + (i + 1);
                // A reply beginning with "1" means the channel is displayed, and hidden channels
                // add no row.
                bool isDisplayed = mIo.Query(":" + fullScopeChannelName + ":DISP?").Substring(0, 1) == "1";
                if (isDisplayed)
                {
                    string channel = "Channel " + (i + 1);
                    double vscale = mIo.QueryDouble(":" + fullScopeChannelName + ":SCALE?");
                    double vcenter = mIo.QueryDouble(":" + fullScopeChannelName + ":OFFSET?");

                    double hscale;
                    double hcenter;
                    // Channels read the window timebase directly instead of scaling by the stored
                    // ratio.
                    if (measureInDelayWindow)
                    {
                        hscale = mIo.QueryDouble(":TIM:WIND:SCALE?");
                        hcenter = mIo.QueryDouble(":TIM:WIND:POS?");
                    }
                    else
                    {
                        hscale = mIo.QueryDouble(":TIM:SCALE?");
                        hcenter = mIo.QueryDouble(":TIM:POS?");
                    }

                    // Create a string with the scale values
                    channelString += mMakeScaleString(channel, hscale, hcenter, "s", vscale, vcenter, "V");
                }
            }

            return channelString;
        }

        private string mMakeFunctionStrings(bool measureInDelayWindow)
        {
            string functionString = string.Empty;

            // For each Function
            for (int i = 0; i < 4; i++)
            {
                // Exactly four functions are checked, FUNC1 to FUNC4, whatever the scope model.
                string fullFunctionName = "FUNC" + (i + 1);
                bool isDisplayed = mIo.Query(":" + fullFunctionName + ":DISP?").Substring(0, 1) == "1";

                if (isDisplayed)
                {
                    // Range over 8 vertical divisions and 10 horizontal divisions gives
                    // per-division scale, e.g. a 4 V range gives 0.5 V/div and a 1e-6 s range
                    // gives 1e-7 s/div.
                    string function = "Function " + (i + 1);

                    // Changed .1 to 8 for all range/scale calculations per CR0210435784
                    double vscale = mIo.QueryDouble(":" + fullFunctionName + ":VERTICAL:RANGE?") / 8;
                    double vcenter = mIo.QueryDouble(":" + fullFunctionName + ":VERTICAL:OFFSET?");

                    // Changed .1 to 10 horizontal range/scale calc. per CR0210435784
                    double hscale = mIo.QueryDouble(":" + fullFunctionName + ":HORIZONTAL:RANGE?") / 10;
                    double hcenter;
                    if (measureInDelayWindow)
                    {
                        // With ratio 0.01, a 1e-7 s/div function becomes 1e-9 s/div, and it is
                        // centred on the window position instead of its own.
                        hscale *= mChannelScaleMainDelayRatio;
                        hcenter = mChannelDelayPosition;
                    }
                    else
                    {
                        // The upper window uses the function's own horizontal position.
                        hcenter = mIo.QueryDouble(":" + fullFunctionName + ":HORIZONTAL:POSITION?");
                    }

                    // Create a string with the scale values
                    functionString += mMakeScaleString(function, hscale, hcenter, "s", vscale, vcenter, "V");
                }
            }

            return functionString;
        }

        private string mMakeMemoryStrings(bool measureInDelayWindow)
        {
            string memoryString = string.Empty;

            // For each Memory
            for (int i = 0; i < 4; i++)
            {
                // Same pattern as functions, using WMEM1 to WMEM4 and the X/Y range and offset
                // queries.
                string fullMemoryName = "WMEM" + (i + 1);
                bool isDisplayed = mIo.Query(":" + fullMemoryName + ":DISP?").Substring(0, 1) == "1";

                if (isDisplayed)
                {
                    string memory = "Memory " + (i + 1);

                    // Changed .1 to 8 for all range/scale calculations per CR0210435784
                    double vscale = mIo.QueryDouble(":" + fullMemoryName + ":YRANGE?") / 8;
                    double vcenter = mIo.QueryDouble(":" + fullMemoryName + ":YOFFSET?");

                    // Changed .1 to 10 horizontal range/scale calc. per CR0210435784
                    double hscale = mIo.QueryDouble(":" + fullMemoryName + ":XRANGE?") / 10;
                    double hcenter;
                    if (measureInDelayWindow)
                    {
                        // Scaled to the lower window exactly as for functions.
                        hscale *= mChannelScaleMainDelayRatio;
                        hcenter = mChannelDelayPosition;
                    }
                    else
                    {
                        hcenter = mIo.QueryDouble(":" + fullMemoryName + ":XOFFSET?");
                    }

                    // Create a string with the scale values
                    memoryString += mMakeScaleString(memory, hscale, hcenter, "s", vscale, vcenter, "V");
                }
            }

            return memoryString;
        }

        private string mMakeJitterInfoStrings()
        {
            string jitterInfoString = string.Empty;

            // If any of the two jitter options are licensed...
            string[] jitterOptions = { "EZJ", "EZP" };
            // If neither option is licensed, an empty string is returned and no jitter rows
            // appear.
            if (Utils.IsAnyOptionLicensed(jitterOptions))
            {
                string measSource;
                string query;
                bool isDisplayed;

                // Meas Trend
                measSource = "MEAS:JITTER:TREND";
                query = ":" + measSource + "?";
                // The trend display query itself returns the on/off state, with "1" meaning shown.
                isDisplayed = mIo.Query(query).Substring(0, 1) == "1";
                if (isDisplayed)
                {
                    query = ":" + measSource + ":VERTICAL:RANGE?";
                    // The raw reply is parsed with double.Parse rather than QueryDouble, and the
                    // range is divided by 8 as for the other sources.
                    double vscale = double.Parse(mIo.Query(query)) / 8;
                    query = ":" + measSource + ":VERTICAL:OFFSET?";
                    double vcenter = double.Parse(mIo.Query(query));
                    // This row is assembled by hand because its horizontal columns hold the
                    // literal text "See Channel" and its vertical values carry no units or "/div".
                    string jitterInfo = "Meas Trend".PadRight(SourceColumnTitle.Length)
                                        + "See Channel".PadRight(HorizontalScaleColumnTitle.Length)
                                        + "See Channel".PadRight(HorizontalPositionColumnTitle.Length)
                                        + TestStepLib.Evaluator.FormatSci(vscale).PadRight(VerticalScaleColumnTitle.Length)
                                        + TestStepLib.Evaluator.FormatSci(vcenter).PadRight(VerticalOffsetColumnTitle.Length)
                                        + "\n";
                    jitterInfoString += jitterInfo;
                }


                // Meas Spectrum
                measSource = "MEAS:JITTER:SPECTRUM";
                query = ":" + measSource + "?";
                isDisplayed = mIo.Query(query).Substring(0, 1) == "1";
                if (isDisplayed)
                {
                    query = ":" + measSource + ":VERTICAL:RANGE?";
                    double vscale = double.Parse(mIo.Query(query)) / 8;
                    query = ":" + measSource + ":VERTICAL:OFFSET?";
                    double vcenter = double.Parse(mIo.Query(query));
                    query = ":" + measSource + ":HORIZONTAL:RANGE?";
                    // Spectrum rows use Hz across and seconds up, so units are passed as "Hz" and
                    // "s" instead of "s" and "V".
                    double hscale = double.Parse(mIo.Query(query)) / 10;
                    query = ":" + measSource + ":HORIZONTAL:POSITION?";
                    double hcenter = double.Parse(mIo.Query(query));

                    // Create a string with the scale values
                    jitterInfoString += mMakeScaleString("Meas Spectrum", hscale, hcenter, "Hz", vscale, vcenter, "s");
                }
            }
            return jitterInfoString;
        }

        /// <summary>
        /// Formats each value with FormatSci, appends units and "/div" for the scale columns, and
        /// pads each cell to its title length; PadRight never truncates, so a long value pushes
        /// later columns to the right.
        /// </summary>
        private static string mMakeScaleString(string channel, double horizontalScaleValue,
                                               double horizontalPositionValue, string horizontalUnits,
                                               double verticalScaleValue, double verticalOffsetValue,
                                               string verticalUnits)
        {
            string channelString =
                channel.PadRight(SourceColumnTitle.Length)
                + ((TestStepLib.Evaluator.FormatSci(horizontalScaleValue) + horizontalUnits + "/div")).PadRight(HorizontalScaleColumnTitle.Length)
                + ((TestStepLib.Evaluator.FormatSci(horizontalPositionValue) + horizontalUnits) ).PadRight(HorizontalPositionColumnTitle.Length)
                + ((TestStepLib.Evaluator.FormatSci(verticalScaleValue) + verticalUnits + "/div"). PadRight(VerticalScaleColumnTitle.Length))
                + ((TestStepLib.Evaluator.FormatSci(verticalOffsetValue) + verticalUnits) ).PadRight(VerticalOffsetColumnTitle.Length)
                + "\n";

            return channelString;
        }

        #endregion
    }
}
