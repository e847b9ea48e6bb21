/*
 * Merges the outcomes of several permutation runs into one summary: AllPermutationsRan starts true
 * and can only turn false, while the three Any flags start false and can only turn true.
 */
namespace TestStepLib.TestPlan
{
    public class PermutationCompletionStatus
    {
        public bool AllPermutationsRan = true;
        public bool AnyPermutationRan = false;
        public bool AnyPermutationPassed = false;
        public bool AnyPermutationFailed = false;

        /// <summary>
        /// Combining is a logical AND on AllPermutationsRan and an OR on each Any flag, so
        /// appending statuses in any order gives the same result.
        /// </summary>
        public void Append(PermutationCompletionStatus completionStatus)
        {
            if (!completionStatus.AllPermutationsRan)
                AllPermutationsRan = false;

            if (completionStatus.AnyPermutationRan)
                AnyPermutationRan = true;

            if (completionStatus.AnyPermutationPassed)
                AnyPermutationPassed = true;

            if (completionStatus.AnyPermutationFailed)
                AnyPermutationFailed = true;
        }
    }
}
