namespace TestStepLib.Objects
{
    using System.Windows.Forms;

    using TestStepLib.Steps;
    
	/// <summary>
	/// MyRMS: ReportMeas Step class implemented in TestStepLib
	/// </summary>
	public class MyRMS : ReportMeasStep
    {
		#region Constructors

		public MyRMS()
            : base() { }

        public MyRMS(Test test)
            : base()
        {
            Eval = Evaluator.Instance;
            mTest = test;
        }
		#endregion
    }
}
