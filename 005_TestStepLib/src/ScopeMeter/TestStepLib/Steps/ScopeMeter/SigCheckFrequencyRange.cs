using RalroTra;

namespace TestStepLib.Steps
{
    /// <summary>
    ///		all the parameters for the SigCheckFrequencyRange class.
    /// </summary>
    public class SigCheckFrequencyRange
        : CheckSignalStep
    {

        /// <summary>
        /// Minimum Frequency
        /// </summary>
        public double MinFreq;

        /// <summary>
        /// Maximum Frequency
        /// </summary>
        public double MaxFreq;

        /// <summary>
        /// Signal to check
        /// </summary>
        public string Signal;

        /// <summary>
        /// Number of Acquisitions
        /// </summary>
        public int NumAcqs;

        /// <summary>
        /// Create a SigCheckFrequencyRange object.
        /// </summary>
        public SigCheckFrequencyRange()
        {
            mAllowNext = true;
        }

        /// <summary>
        /// This is where all the work is done for the SigCheckFrequencyRange.  It is
        /// comparable to the paint function in graphics programming.
        /// </summary>
        /// <returns>true if criteria is met, otherwise false.</returns>
        protected override bool ImplementCheck(Sicl IO)
        {
            string tempSignal = null;
            TranslateParam(Signal, ref tempSignal);
            for (int i = 0; i < NumAcqs; ++i)
            {
                string result = IO.Query(":DIG;MEAS:FREQ? " + tempSignal);
                double tempValue = double.Parse(result);
                if (tempValue < MinFreq || tempValue > MaxFreq)
                    return false;
            }
            return true;
        }
    }
}
