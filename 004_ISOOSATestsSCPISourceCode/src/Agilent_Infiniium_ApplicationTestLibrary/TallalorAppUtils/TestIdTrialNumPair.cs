/*
 * Pairs a test id with a zero-based trial number. It also provides a comparer that sorts pairs so
 * that the highest trial number comes first.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace RalroTra.Utilities
{
    public class TestIdTrialNumPair
    {
        private readonly int mTestId;
        private readonly long mTrialNumZeroBased;

        // Property Accessors

        public int TestId
        {
            get { return mTestId; }
        }

        public long TrialNumZeroBased
        {
            get { return mTrialNumZeroBased; }
        }

        /// <summary>
        /// The trial number is stored as given, with no conversion to a zero-based value.
        /// </summary>
        public TestIdTrialNumPair(int testId, long trialNum)
        {
            mTrialNumZeroBased = trialNum;
            mTestId = testId;
        }

        public override string ToString()
        {
            return "TestID=" + TestId + " TrialNumZeroBased=" + TrialNumZeroBased;
        }

        public class DescendingOrderTrialComparer : IComparer<TestIdTrialNumPair>
        {
            /// <summary>
            /// Throws on null. Trial 5 against trial 2 returns -1, so trial 5 sorts first. Equal
            /// trial numbers compare as 0 whatever their test ids are.
            /// </summary>
            public int Compare(TestIdTrialNumPair pair1, TestIdTrialNumPair pair2)
            {
                if (pair1 == null || pair2 == null)
                {
                    throw new Exception("Invalid comparision for TestIdTrialNumPair");
                }

                if (pair1 == pair2)
                {
                    return 0;
                }

                if (pair1.TrialNumZeroBased < pair2.TrialNumZeroBased)
                {
                    return 1;
                }
                if (pair1.TrialNumZeroBased > pair2.TrialNumZeroBased)
                {
                    return -1;
                }

                return 0;
            }

        }
    }
}
