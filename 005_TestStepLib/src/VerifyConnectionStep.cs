namespace TestStepLib.Steps
{
    /// <summary>
    /// This class asks for the connection to the instrument to be verified
    /// </summary>
    public class VerifyConnectionStep : TestStep
    {
        /// <summary>Initializes a new instance of the <see cref="VerifyConnectionStep"/> class.</summary>
        public VerifyConnectionStep()
            : base()
        {
        }

        /// <summary>
        /// this function performs the actual test
        /// </summary>
        /// <returns>True:The Test Passed False: The Test Failed</returns>
        public override bool ImplementPerformStep()
        {
            string message = Eval.SubstituteVars(this.StepDescriptor);

            this.OnVerifyConnection(message);

            return true;
        }
    }
}
