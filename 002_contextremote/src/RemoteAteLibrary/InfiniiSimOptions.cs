/*
 * Holds InfiniiSim settings for a scope channel, where each setting may be left unset, and
 * converts them to and from a "Name=value; ..." text form. Each property keeps its value in a
 * nullable field (for State, a separate flag), and a matching Valid property reports whether it
 * was assigned. ToString writes only the assigned settings. Parse starts from an empty instance
 * and hands the text to RemoteAteUtilities.ParseAndSetProperties. The static example lists supply
 * ARSL and C# usage lines for context help.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    [Serializable]
    public class InfiniiSimOptions
    {
        public enum InfiniiSimState
        {
            Off,
            TwoPort,
            FourPort
        }

        /// <summary>
        /// State is a plain enum, so a separate flag records whether it was set; without the flag
        /// an unset state would read as Off.
        /// </summary>
        private InfiniiSimState mState;
        private bool mStateValid;
        /// <summary>
        /// A null in these fields means not set; the matching getters read Value and throw
        /// InvalidOperationException when unset, so callers check the Valid property first.
        /// </summary>
        private double? mBandwidth;
        private bool? mBandwidthLimitEnabled;
        private double? mSpan;
        private string mTransferFunction;
        private bool? mIncludeDelay;
        private int? mResponseCorrection;

        [Browsable(false)] public bool BandwidthLimitEnabledValid { get { return mBandwidthLimitEnabled.HasValue; } }
        public bool BandwidthLimitEnabled
        {
            get
            {
                return mBandwidthLimitEnabled.Value;
            }
            set
            {
                mBandwidthLimitEnabled = value;
            }
        }
        [Browsable(false)] public bool BandwidthValid { get { return mBandwidth.HasValue; } }
        public double Bandwidth
        {
            get
            {
                return mBandwidth.Value;
            }
            set
            {
                mBandwidth = value;
            }
        }
        [Browsable(false)] public bool StateValid { get { return mStateValid; } }
        public InfiniiSimState State
        {
            get
            {
                return mState;
            }
            set
            {
                mState = value;
                // Any assignment, including Off, marks State as set.
                mStateValid = true;
            }
        }
        [Browsable(false)] public bool SpanValid { get { return mSpan.HasValue; } }
        public double Span
        {
            get
            {
                return mSpan.Value;
            }
            set
            {
                mSpan = value;
            }
        }
        /// <summary>
        /// Validity here rests on a null check rather than on HasValue.
        /// </summary>
        [Browsable(false)] public bool TransferFunctionValid { get { return (this.mTransferFunction != null); } }
        public string TransferFunction
        {
            get
            {
                return mTransferFunction;
            }
            set
            {
                // A null assignment is stored as an empty string, so once TransferFunction has
                // been assigned it stays valid, even if it was set to null.
                if (value == null) value = string.Empty;
                mTransferFunction = value;
            }
        }
        [Browsable(false)] public bool IncludeDelayValid { get { return mIncludeDelay.HasValue; } }
        public bool IncludeDelay
        {
            get
            {
                return mIncludeDelay.Value;
            }
            set
            {
                mIncludeDelay = value;
            }
        }
        [Browsable(false)] public bool ResponseCorrectionValid { get { return mResponseCorrection.HasValue; } }
        public int ResponseCorrection
        {
            get
            {
                return mResponseCorrection.Value;
            }
            set
            {
                mResponseCorrection = value;
            }
        }

        /************************/
        // USED FOR CONTEXT HELP:

        /// <summary>
        /// Combines the list of elements into strings per line
        /// </summary>
        [Browsable(false)] public static List<List<String>> ArslFormatExamples
        {
            // Returns a new list on each call, holding one example of two ARSL lines that each set
            // two properties separated by a semicolon.
            get
            {
                List<List<String>> examples = new List<List<String>>();
                List<String> commands;

                commands = new List<String>();
                commands.Add("BandwidthLimitEnabled = <boolean>; Bandwidth = <bandwidth>");

                commands.Add("State = <state>; TransferFunction = <full path>");

                examples.Add(commands);
                return examples;
            }
        }

        /// <summary>
        /// Combines the list of elements into strings per line
        /// </summary>
        [Browsable(false)] public static List<List<String>> CSharpFormatExamples
        {
            // Returns two examples of three lines each; every example starts by declaring obj
            // before its assignments.
            get
            {
                List<List<String>> examples = new List<List<String>>();
                List<String> commands;

                commands = new List<String>();
                commands.Add("InfiniiSimOptions obj");
                commands.Add("obj.BandwidthLimitEnabled = <boolean>");
                commands.Add("obj.Bandwidth = <bandwidth>");
                examples.Add(commands);

                commands = new List<String>();
                commands.Add("InfiniiSimOptions obj");
                commands.Add("obj.State = <state>");
                commands.Add("obj.TransferFunction = <full path>");
                examples.Add(commands);

                return examples;
            }
        }

        /// <summary>
        /// Only the properties that the helper assigns become valid; the rest stay unset and are
        /// left out of ToString.
        /// </summary>
        [Browsable(false)] public static InfiniiSimOptions Parse(String definition)
        {
            InfiniiSimOptions options = new InfiniiSimOptions();
            RemoteAteUtilities.ParseAndSetProperties(definition, options);
            return options;
        }

        /// <summary>
        /// Settings are appended in a fixed order (State, BandwidthLimitEnabled, Bandwidth, Span,
        /// TransferFunction, IncludeDelay, ResponseCorrection), whatever order they were assigned
        /// in; with none set the result is an empty string.
        /// </summary>
        public override String ToString()
        {
            String definition = string.Empty;
            // The separator starts empty and becomes "; " after the first written setting, so
            // there is no leading separator. For example, State = TwoPort with Bandwidth = 2.5e9
            // gives "State=TwoPort; Bandwidth=2.500E+09".
            String separator = "";

            if (this.StateValid)
            {
                definition = string.Concat(definition, separator, "State=", this.State);
                separator = "; ";
            }
            if (this.BandwidthLimitEnabledValid)
            {
                definition = string.Concat(definition, separator, "BandwidthLimitEnabled=", this.BandwidthLimitEnabled);
                separator = "; ";
            }
            if (this.BandwidthValid)
            {
                // The format keeps four significant digits, so 1234567890 is written as 1.235E+09
                // and any precision beyond that is lost.
                definition = string.Concat(definition, separator, "Bandwidth=", this.Bandwidth.ToString("0.000E+00"));
                separator = "; ";
            }
            if (this.SpanValid)
            {
                definition = string.Concat(definition, separator, "Span=", this.Span.ToString("0.000E+00"));
                separator = "; ";
            }
            if (this.TransferFunctionValid)
            {
                definition = string.Concat(definition, separator, "TransferFunction=", this.TransferFunction);
                separator = "; ";
            }
            if (this.IncludeDelayValid)
            {
                definition = string.Concat(definition, separator, "IncludeDelay=", this.IncludeDelay);
                separator = "; ";
            }
            // This is the last setting, so no separator update follows it.
            if (this.ResponseCorrectionValid)
            {
                definition = string.Concat(definition, separator, "ResponseCorrection=", this.ResponseCorrection);
            }
            return definition;
        }
    }
}
