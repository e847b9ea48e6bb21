/*
 * Describes the pass limits for one or more tests, keyed by a comma-separated id string that is
 * parsed into a list of integer ids. The id count decides whether Name and Description come from
 * the single-test fields or the summary fields, and IsValid depends on that choice. The XmlIgnore
 * attributes keep the parsed list, the single-test fields and Units out of XML, so on loading the
 * list is rebuilt through the ID setter. CopyFrom makes an independent copy, and UpdateInfo resets
 * the ids and texts together.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TestStepLib.Steps;

namespace TestStepLib.Objects
{
    public class TestLimit
    {
        public TestLimit()
        {
            // PassLimits starts non-null, so OverwriteLimits is true until PassLimits is set to
            // null.
            PassLimits = new ComplianceLimits();
        }

        public bool OverwriteLimits
        {
            get
            {
                return (PassLimits != null);
            }
        }

        public ComplianceLimits PassLimits = null;

        public string ID
        {
            get
            {
                return RawIDs;
            }
            set
            {
                RawIDs = value;
                // Parts that are not integers are dropped silently: "3,x,7" gives ids 3 and 7. The
                // raw string is kept unchanged for the getter.
                string[] parts = RawIDs.Split(',');

                mTestIDs.Clear();
                for (int ii = 0; ii < parts.Length; ii++)
                {
                    try
                    {
                        int id = int.Parse(parts[ii]);
                        TestIDs.Add(id);
                    }
                    catch (FormatException) { }
                }
            }
        }

        public bool IsMultiTestLimit
        {
            get
            {
                // More than one id selects the summary name and description.
                return ((TestIDs != null) && (TestIDs.Count > 1));
            }
        }

        [XmlIgnore]
        public List<int> TestIDs
        {
            get
            {
                return mTestIDs;
            }
        }

        public bool CoversId(int IdToCheck)
        {
            foreach (int id in TestIDs)
            {
                if (IdToCheck == id) { return true; }
            }
            return false;
        }

        private string RawIDs;
        public string Reference;

        [XmlIgnore]
        public string Description
        {
            get
            {
                if (!IsMultiTestLimit) { return SingleTestDescription; }
                return SummaryDescription;
            }
        }

        [XmlIgnore]
        public string Name
        {
            get
            {
                if (!IsMultiTestLimit)
                {
                    return SingleTestName;
                }
                return SummaryName;
            }
        }

        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                // Validity follows whichever name the id count selects, so a single-test limit
                // with only SummaryName set is invalid.
                return !string.IsNullOrEmpty(Name);
            }
        }

        public string PrecisionLevel;

        [XmlIgnore]
        public string SingleTestDescription;
        public string SummaryDescription;
        [XmlIgnore]
        public string SingleTestName;
        public string SummaryName;
        [XmlIgnore]
        public string Units;

        public override string ToString()
        {
            return Name;
        }

        private readonly List<int> mTestIDs = new List<int>();

        public TestLimit CopyFrom()
        {
            TestLimit result = new TestLimit();
            // The id list is copied element by element, so later changes to either object's list
            // do not affect the other; PassLimits is copied through its own CopyFrom.
            result.mTestIDs.Clear();
            foreach (int id in mTestIDs)
            {
                result.mTestIDs.Add(id);
            }
            result.PassLimits = (PassLimits != null) ? PassLimits.CopyFrom() : null;
            result.PrecisionLevel = this.PrecisionLevel;
            result.RawIDs = this.RawIDs;
            result.Reference = this.Reference;
            result.SingleTestDescription = this.SingleTestDescription;
            result.SingleTestName = this.SingleTestName;
            result.SummaryDescription = this.SummaryDescription;
            result.SummaryName = this.SummaryName;
            result.Units = this.Units;
            return result;
        }

        public void UpdateInfo(string testIds, string testName, string testDescription)
        {
            RawIDs = testIds;
            TestIDs.Clear();
            
            string[] parsedIds = RawIDs.Split(',');

            foreach (string si in parsedIds)
            {
                // Unlike the ID setter, a non-integer part throws here, after RawIDs has already
                // been replaced and the list cleared.
                TestIDs.Add(int.Parse(si));
            }

            // The ids are parsed first because this check depends on their count. For "4,5" the
            // summary texts are set; for "4" the single-test texts are set and the summary texts
            // are blanked.
            if (IsMultiTestLimit)
            {
                SummaryName = testName;
                SummaryDescription = testDescription;
            }
            else
            {
                SingleTestName = testName;
                SingleTestDescription = testDescription;
                SummaryName = string.Empty;
                SummaryDescription = string.Empty;
            }
        }
    }
}
