/*
 * Runs the tRRD_L check, test 4600, through MainModel.I with the number set from XML.
 */
using System;
using TestStepLib.Steps;

namespace Agilent.Logic.Apps.DDR
{
    public class Test4600 : TestStep
    {
        public string MyXmlVariable;

        public override bool ImplementPerformStep()
        {
			bool procCompleted;
			// Throws on a null or non-integer value.
			Int32 num = Int32.Parse(MyXmlVariable);
            procCompleted = MainModel.I.Test4600(num);
            return procCompleted;
        }
    }
}
