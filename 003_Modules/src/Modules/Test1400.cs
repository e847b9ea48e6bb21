/*
 * Parses the step's text field as an integer, runs MainModel's Test1400 with it and returns its
 * result.
 */
using System;
using TestStepLib.Steps;

namespace Agilent.Logic.Apps.DDR
{
    public class Test1400 : TestStep
    {
        public string MyXmlVariable;

        public override bool ImplementPerformStep()
        {
			bool procCompleted;
			// Int32.Parse throws on null, empty or non-numeric text.
			int num = Int32.Parse(MyXmlVariable);
            procCompleted = MainModel.I.Test1400(num);
             return procCompleted;
        }
    }
}
