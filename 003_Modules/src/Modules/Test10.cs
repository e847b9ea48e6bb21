/*
 * Runs the pretest through the shared MainModel instance and returns whether it completed.
 */
using TestStepLib.Steps;

namespace Agilent.Logic.Apps.DDR
{
    public class Test10 : TestStep
    {
        public override bool ImplementPerformStep()
        {
            bool procCompleted = MainModel.I.DoPretest();
            return procCompleted;
        }
    }
}
