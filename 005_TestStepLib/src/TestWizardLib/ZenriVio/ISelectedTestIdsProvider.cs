/*
 * Supplies the IDs of tests currently checked for running.
 */
using System.Collections.Generic;

namespace TestStepLib.Objects
{
    public interface ISelectedTestIdsProvider
    {
        List<int> GetCheckedTestList();
    }
}
