/*
 * Holds one trial's actual value, margin and ordered extra values for one test, and converts them
 * to and from raw entry lines. Each raw line carries a test id, a trial number, an item id and a
 * value, joined by CoreResultRawEntry.RawEntryFieldSeparator. ToRawEntries writes the extras first
 * with item ids counting up from 0, then the actual value under item id -1 and the margin under
 * -2, so the margin line ends each group. FromRawEntries and GetItem read the items back by the
 * same ids. Static helpers search and measure lists of these groups, and equality compares every
 * field and each extra value in order.
 */
using System;
using System.Collections.Generic;

namespace TestStepLib.Objects
{
    /// <summary>
    /// Core result values of one trial of a test, convertible to and from raw entries
    /// </summary>
    public class CoreResultInfo
    {
        /// <summary>
        /// Negative item ids mark the fixed items so they cannot collide with extra values, whose
        /// ids start at 0.
        /// </summary>
        public static readonly int RAW_DATA_ACTUAL_VALUE_ITEM_ID = -1;
        public static readonly int RAW_DATA_MARGIN_ITEM_ID = -2;
        /// <summary>
        /// The margin is written last by ToRawEntries, so a line carrying this id ends a result
        /// group; LegacyCoreResultRawEntryIsClosure tests for it.
        /// </summary>
        public static readonly int RAW_DATA_LAST_ITEM_ID = RAW_DATA_MARGIN_ITEM_ID;

        private string mActualValue;
        private string mMargin;
        private string mTestName;
        private long mTrialNumZeroBased;
        /// <summary>
        /// Created once and never replaced; ExtraValues hands out this same list, so callers fill
        /// it in place.
        /// </summary>
        private readonly List<string> mExtraValues = new List<string>();
        /// <summary>
        /// -1 means no test id has been set; IsValid stays false until TestId is assigned, for
        /// example by an actual value line in FromRawEntries.
        /// </summary>
        private int mTestId = -1;

        public CoreResultInfo()
        {
        }

        public bool IsValid
        {
            get
            {
                return (mTestId != -1);
            }
        }

        public long TrialNumZeroBased
        {
            get { return mTrialNumZeroBased; }
            set { mTrialNumZeroBased = value; }
        }

        public string ActualValue
        {
            get { return mActualValue; }
            set { mActualValue = value; }
        }

        public string Margin
        {
            get { return mMargin; }
            set { mMargin = value; }
        }

        public List<string> ExtraValues
        {
            get { return mExtraValues; }
        }

        public string TestName
        {
            get { return mTestName; }
            set { mTestName = value; }
        }

        public int TestId
        {
            get { return mTestId; }
            set { mTestId = value; }
        }

        public override string ToString()
        {
            return string.Concat("TestID=", TestId, ",TrialNumZeroBased=", TrialNumZeroBased,
                                 ",ActualValue=", ActualValue, ",Margin=", Margin);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // Requires the exact type, so an instance of a derived type never equals a
            // CoreResultInfo through this overload.
            if (obj.GetType() != typeof(CoreResultInfo)) { return false; }
            return Equals((CoreResultInfo)obj);
        }

        /// <summary>Converts this result into raw entry lines</summary>
        public List<string> ToRawEntries()
        {
            List<string> entries = new List<string>();

            // Extra values get item ids 0, 1, 2 and so on in list order. For test 5, trial 0 with
            // extras a and b, actual 1.2 and margin 0.3, the lines carry item ids 0, 1, -1 and -2.
            // TestName is not written into any line.
            int itemId = 0;
            foreach (string extra in mExtraValues)
            {
                entries.Add(string.Concat(TestId, CoreResultRawEntry.RawEntryFieldSeparator,
                                          TrialNumZeroBased, CoreResultRawEntry.RawEntryFieldSeparator,
                                          itemId++, CoreResultRawEntry.RawEntryFieldSeparator, extra));
            }

            entries.Add(string.Concat(TestId, CoreResultRawEntry.RawEntryFieldSeparator,
                                      TrialNumZeroBased, CoreResultRawEntry.RawEntryFieldSeparator,
                                      RAW_DATA_ACTUAL_VALUE_ITEM_ID, CoreResultRawEntry.RawEntryFieldSeparator,
                                      ActualValue));

            entries.Add(string.Concat(TestId, CoreResultRawEntry.RawEntryFieldSeparator,
                                      TrialNumZeroBased, CoreResultRawEntry.RawEntryFieldSeparator,
                                      RAW_DATA_MARGIN_ITEM_ID, CoreResultRawEntry.RawEntryFieldSeparator,
                                      Margin));

            return entries;
        }

        /// <summary>Builds a result from raw entry lines</summary>
        public static CoreResultInfo FromRawEntries(ICollection<string> entries)
        {
            CoreResultInfo info = new CoreResultInfo();
            // An empty collection yields a default result with TestId -1, so IsValid is false.
            if (entries.Count <= 0)
            {
                return info;
            }

            foreach (string line in entries)
            {
                CoreResultRawEntry entry = new CoreResultRawEntry(line);
                if (!entry.Valid)
                {
                    // One malformed line aborts the whole conversion rather than being skipped.
                    throw new ArgumentException("Invalid raw entry: " + line);
                }

                if (entry.ItemId == RAW_DATA_ACTUAL_VALUE_ITEM_ID)
                {
                    // Test id and trial number are taken only from the actual value line; if none
                    // is present, TestId stays -1.
                    info.TestId = entry.TestId;
                    info.TrialNumZeroBased = entry.TrialNum;
                    info.ActualValue = entry.Value;
                }
                else if (entry.ItemId == RAW_DATA_MARGIN_ITEM_ID)
                {
                    info.Margin = entry.Value;
                }
                else
                {
                    // Any other item id counts as an extra value, appended in the order the lines
                    // arrive; the item id itself does not decide the position.
                    info.ExtraValues.Add(entry.Value);
                }
            }
            return info;
        }

        public string GetItem(int tokenIndex)
        {
            if (tokenIndex == RAW_DATA_ACTUAL_VALUE_ITEM_ID)
            {
                return ActualValue;
            }
            if (tokenIndex == RAW_DATA_MARGIN_ITEM_ID)
            {
                return Margin;
            }
            // Ids below -2 or past the end of the extras fall through to an empty string instead
            // of throwing.
            if ((tokenIndex >= 0) && (ExtraValues.Count > tokenIndex))
            {
                return ExtraValues[tokenIndex];
            }
            return string.Empty;
        }

        public static int GetMaxNumExtraFields(IEnumerable<CoreResultInfo> infoGroups)
        {
            int max = 0;
            foreach (CoreResultInfo info in infoGroups)
            {
                if (info.ExtraValues.Count > max)
                {
                    max = info.ExtraValues.Count;
                }
            }
            return max;
        }

        public static int GetIndexOfGroupContaining(List<CoreResultInfo> groups, int testId, long zeroBasedTrialNum)
        {
            int index = 0;
            foreach (CoreResultInfo info in groups)
            {
                // Linear search returning the position of the first group that matches both test
                // id and trial, or -1 if none does.
                if ((info.TestId == testId) && (info.TrialNumZeroBased == zeroBasedTrialNum))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public static bool LegacyCoreResultRawEntryIsClosure(string line)
        {
            // Only the item id of the parsed legacy line is used; a match with the margin id means
            // the line closes a group.
            CoreResultRawEntry entry = CoreResultRawEntry.CreateFromLegacy(line, -1L);
            return (entry.ItemId == RAW_DATA_LAST_ITEM_ID);
        }

        public bool Equals(CoreResultInfo obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }

            bool extrasEqual = true;
            // Extras must match in count and then position by position, so the same values in a
            // different order are unequal.
            if (ExtraValues.Count != obj.ExtraValues.Count)
            {
                extrasEqual = false;
            }
            else
            {
                for (int ii = 0; ii < ExtraValues.Count; ii++)
                {
                    extrasEqual &= (ExtraValues[ii] == obj.ExtraValues[ii]);
                }
            }

            return Equals(obj.mActualValue, mActualValue)
                   && extrasEqual
                   && Equals(obj.mMargin, mMargin)
                   && (obj.mTestId == mTestId)
                   && Equals(obj.mTestName, mTestName)
                   && (obj.mTrialNumZeroBased == mTrialNumZeroBased);
        }

        public override int GetHashCode()
        {
            int hash = (mActualValue != null) ? mActualValue.GetHashCode() : 0;
            // Only the count of extras feeds the hash, which stays consistent with Equals because
            // equal results have equal counts. The multiplications wrap on overflow in C#'s
            // default unchecked context.
            hash = (hash * 397) ^ ((mExtraValues != null) ? mExtraValues.Count : 0);
            hash = (hash * 397) ^ ((mMargin != null) ? mMargin.GetHashCode() : 0);
            hash = (hash * 397) ^ mTestId;
            hash = (hash * 397) ^ ((mTestName != null) ? mTestName.GetHashCode() : 0);
            hash = (hash * 397) ^ mTrialNumZeroBased.GetHashCode();
            return hash;
        }
    }
}
