/*
 * Receives a callback each time a ReportedTest result is added.
 */
namespace TestStepLib
{
    interface IResultNotifySink
    {
        void ResultAdded(ReportedTest t);
    }
}
