/*
 * Reports whether results exist, clears them, and attaches user tables to tests.
 */
using Agilent.Infiniium.AppFW.Remote;

namespace TestStepLib.Objects
{
    public interface IResultsManager
    {
        bool ResultsExist { get; }

        void ClearResults();
        void AddUserTable(Test test, TableData table);
    }
}
