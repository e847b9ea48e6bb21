using RalroTra;

namespace TestStepLib.Steps
{
    /// <summary>
    ///		all the parameters for the RepeatComplianceStep class.
    /// </summary>
    public class RepeatComplianceStep
    {

        /// <summary>
        /// Number of times to repeat.
        /// </summary>
        public int RepCount;

        /// <summary>
        /// How many steps to go back if a failure occurs.
        /// </summary>
        public int GoBack;

        /// <summary>
        /// Where to store the statistics.
        /// </summary>
        public string StatsVar;


        /// <summary>
        /// Create a RepeatComplianceStep object.
        /// </summary>
        public RepeatComplianceStep()
        {
        }
    }
}
