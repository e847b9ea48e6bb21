/*
 * Converts the text field to an integer and returns the result of MainModel's Test200 run with it.
 */
using System;
using TestStepLib.Steps;

namespace Agilent.Logic.Apps.DDR
{
    public class Test200 : TestStep
    {
        public string MyXmlVariable;

        public override bool ImplementPerformStep()
        {
			bool procCompleted;
			// Text such as "12" gives 12; non-numeric text throws.
			int num = Int32.Parse(MyXmlVariable);
            procCompleted = MainModel.I.Test200(num);
            return procCompleted;
        }
    }
}
