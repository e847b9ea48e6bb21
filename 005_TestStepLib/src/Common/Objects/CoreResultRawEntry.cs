/*
 * Parses and holds one comma-separated raw result entry of four fields: test ID, trial number,
 * item ID and value. The string constructor parses each field in turn, and any failure leaves
 * Valid false instead of throwing. The typed constructor and CreateFromLegacy both build an entry
 * string and then go through that same parser. CreateFromLegacy turns a three-field legacy entry
 * "testId,itemId,value" into the current form by inserting a supplied trial number.
 * ValidateRawEntry checks the same fields but throws instead.
 */
using System;

namespace TestStepLib.Objects
{
    public class CoreResultRawEntry
    {
        /// <summary>
        /// Only the first character of this string is used when splitting.
        /// </summary>
        public static readonly string RawEntryFieldSeparator = ",";
        public const int INVALID_INT_PROPERY_VALUE = -1;
        public const long INVALID_LONG_PROPERY_VALUE = -1;
        private const int ITEM_ID_TOKEN_INDEX = 2;
        public const int NUM_TOKENS_PER_ENTRY = 4;
        public const int TEST_ID_TOKEN_INDEX = 0;
        private const int TRIAL_NUM_TOKEN_INDEX = 1;
        private const int VALUE_TOKEN_INDEX = 3;
        /// <summary>
        /// Stays null when parsing fails, so ToString then returns null.
        /// </summary>
        readonly string mEntry;
        readonly bool mValid;
        readonly int mItemID = INVALID_INT_PROPERY_VALUE;
        readonly int mTestID = INVALID_INT_PROPERY_VALUE;
        readonly long mTrialNum = INVALID_LONG_PROPERY_VALUE;
        readonly string mValue;

        /// <summary>
        /// For example (7, 3, 2, "1.5") becomes "7,3,2,1.5". A value that itself contains a comma
        /// is cut at that comma when re-parsed, because only token 3 is kept.
        /// </summary>
        public CoreResultRawEntry(int testID, long trialNum, int itemId, string value) :
            this(string.Concat(testID, RawEntryFieldSeparator, trialNum, RawEntryFieldSeparator, itemId,
                RawEntryFieldSeparator, value))
        {
        }

        /// <summary>
        /// Fields are assigned in order. If a later field fails, the earlier ones keep their parsed
        /// values while Valid is false and the entry string stays null. Any exception, including an
        /// OverflowException from int.Parse, is absorbed here.
        /// </summary>
        public CoreResultRawEntry(string entry)
        {
            try
            {
                mTestID = GetTestIdFromRawResultEntry(entry);
                mTrialNum = GetTrialNumFromRawResultEntry(entry);
                mItemID = GetItemIdFromRawResultEntry(entry);
                mValue = GetValueFromRawResultEntry(entry);
                mEntry = entry;
                mValid = true;
            }
            catch (Exception)
            {
                mValid = false;
            }
        }

        public int TestId
        {
            get { return mTestID; }
        }

        public int ItemId
        {
            get { return mItemID; }
        }

        public Int64 TrialNum
        {
            get { return mTrialNum; }
        }

        public string Value
        {
            get { return mValue; }
        }

        public bool Valid
        {
            get { return mValid; }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (CoreResultRawEntry)) return false;
            // The exact-type check means an instance of a derived class never equals a
            // CoreResultRawEntry.
            return Equals((CoreResultRawEntry) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines every field with the 397 multiplier; unchecked lets the multiplication
                // wrap instead of throwing.
                int result = (mEntry != null ? mEntry.GetHashCode() : 0);
                result = (result*397) ^ mTestID;
                result = (result*397) ^ mItemID;
                result = (result*397) ^ mTrialNum.GetHashCode();
                result = (result*397) ^ (mValue != null ? mValue.GetHashCode() : 0);
                result = (result*397) ^ mValid.GetHashCode();
                return result;
            }
        }

        public override string ToString()
        {
            return mEntry;
        }

        public bool Equals(CoreResultRawEntry obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The raw string is compared too, so "07,3,2,x" and "7,3,2,x" are unequal even though
            // their parsed IDs match.
            return Equals(obj.mEntry, mEntry) && obj.mTestID == mTestID && obj.mItemID == mItemID &&
                   obj.mTrialNum == mTrialNum && Equals(obj.mValue, mValue) && obj.mValid.Equals(mValid);
        }

        public static CoreResultRawEntry CreateFromLegacy(string legacyEntry, long trialNum)
        {
            // Legacy token 0 is the test ID, token 1 the item ID and token 2 the value. For
            // example, legacy "7,2,1.5" with trialNum 3 becomes "7,3,2,1.5". A bad legacy field
            // throws ArgumentException here, before the constructor can mark the entry invalid.
            string entry = GetTestIdFromLegacyRawResultEntry(legacyEntry) + RawEntryFieldSeparator + trialNum +
                           RawEntryFieldSeparator + GetItemIdFromLegacyRawResultEntry(legacyEntry) +
                           RawEntryFieldSeparator + GetValueFromLegacyRawResultEntry(legacyEntry);
            return new CoreResultRawEntry(entry);
        }

        /// <summary>
        /// Requires at least four tokens and numeric ID and trial fields. The value is not checked
        /// beyond being present, extra tokens are accepted, and an overflowing number escapes as
        /// OverflowException rather than ArgumentException.
        /// </summary>
        public static void ValidateRawEntry(string entry)
        {
            string[] fields = entry.Split(RawEntryFieldSeparator.ToCharArray()[0]);
            if (fields.Length < NUM_TOKENS_PER_ENTRY) throw new ArgumentException("Entry has too few tokens.");
            GetTestIdFromRawResultEntry(entry);
            GetTrialNumFromRawResultEntry(entry);
            GetItemIdFromRawResultEntry(entry);
        }

        private static int GetTestIdFromRawResultEntry(string entry)
        {
            string token = mGetRawResultEntryToken(entry, TEST_ID_TOKEN_INDEX);
            try
            {
                return int.Parse(token);
            }
            catch(FormatException fe)
            {
                throw new ArgumentException("Invalid test ID field in entry: " + entry, fe);
            }
        }

        private static int GetItemIdFromRawResultEntry(string entry)
        {
            string token = mGetRawResultEntryToken(entry, ITEM_ID_TOKEN_INDEX);
            try
            {
                return int.Parse(token);
            }
            catch (FormatException fe)
            {
                throw new ArgumentException("Invalid item ID field in entry: " + entry, fe);
            }
        }

        private static long GetTrialNumFromRawResultEntry(string entry)
        {
            string token = mGetRawResultEntryToken(entry, TRIAL_NUM_TOKEN_INDEX);
            try
            {
                return long.Parse(token);
            }
            catch (FormatException fe)
            {
                throw new ArgumentException("Invalid trial num field in entry: " + entry, fe);
            }
        }

        private static string GetValueFromRawResultEntry(string entry)
        {
            string token = mGetRawResultEntryToken(entry, VALUE_TOKEN_INDEX);
            return token;
        }

        /// <summary>
        /// Splits the whole entry on every call. An index past the end becomes an
        /// ArgumentException; for example, index 3 on "7,3,2" reports "does not have 4 tokens".
        /// </summary>
        private static string mGetRawResultEntryToken(string entry, int tokenIndex)
        {
            string[] tokens = entry.Split(RawEntryFieldSeparator.ToCharArray()[0]);
            string token;
            try
            {
                token = tokens[tokenIndex];
            }
            catch (Exception e)
            {
                throw new ArgumentException("Entry: " + entry + " does not have " + (tokenIndex + 1) + " tokens.", e);
            }
            return token;
        }


        private static int GetTestIdFromLegacyRawResultEntry(string entry)
        {
            return GetTestIdFromRawResultEntry(entry);
        }

        /// <summary>
        /// Unlike the current-format parsers, this catches every exception type, so an overflowing
        /// item ID also becomes an ArgumentException.
        /// </summary>
        private static int GetItemIdFromLegacyRawResultEntry(string entry)
        {
            string token = mGetRawResultEntryToken(entry, 1);
            try
            {
                return int.Parse(token);
            }
            catch (Exception e)
            {
                throw new ArgumentException("Invalid item ID field in entry: " + entry, e);
            }
        }

        private static string GetValueFromLegacyRawResultEntry(string entry)
        {
            string token = mGetRawResultEntryToken(entry, 2);
            return token;
        }
    }
}
