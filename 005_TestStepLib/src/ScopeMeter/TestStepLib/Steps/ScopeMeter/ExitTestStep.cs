
/*
 * Ends the running test by throwing an abort exception that carries the step's message after
 * variable substitution.
 */
namespace TestStepLib.Steps
{
    ///	<summary>
    ///	Stops the test program
    ///	</summary>
	 public class ExitTestStep
        : TestStep
    {
        /// <summary>
        /// Message
        /// </summary>
        public string Message = "";
        public string Title = "Exiting test...";
        public override bool ImplementPerformStep()
        {
            string outMessage = Eval.SubstituteVars(this.Message);
            
            // ImplementPerformStep never returns a bool, because it always exits through this
            // exception.
            throw new Test.AbortTestException(outMessage);
        }
    }
}
