using System;
using System.Globalization;
using Agilent.Infiniium.AppFW.Remote;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.Steps;

namespace ZenriVio.Framework
{
    /// <summary>
    /// The limit sets as the application uses them: the framework's limit-set files (LimitModel), the
    /// active set named by Settings.LimitSetName, and the limits it gives each test.
    /// </summary>
    public class Analysis
    {
        /// <summary>
        /// Makes a limit set the active one (LimitModel.ActivateLimitSet): an official set by its name (a
        /// *.lim file of Settings.LimitSetDir), a user-defined one by its path. The tests of the test list
        /// that it names are judged by its limits from now on.
        /// </summary>
        public void ActivateLimitSet(ActivateLimitSetOptions options)
        {
            LimitModel.ActivateLimitSet(mLoad(options.Type == LimitSetType.UserDefined ? options.Path : mOfficialPath(options.Name)));
        }

        /// <summary>The active limit set's limits of a test.</summary>
        public TestLimits GetTestLimits(int testId)
        {
            if (string.IsNullOrEmpty(Settings.LimitSetName))
            {
                throw new InvalidOperationException("No limit set is active.");
            }
            TestLimitSet activeLimitSet = LimitModel.ActiveLimitSet;
            if (activeLimitSet == null || activeLimitSet.Name != Settings.LimitSetName)
            {
                activeLimitSet = mLoad(mOfficialPath(Settings.LimitSetName));
            }
            TestLimit limit = activeLimitSet.GetTestLimit(testId);
            if (!limit.CoversId(testId))
            {
                throw new ArgumentException("The limit set '" + activeLimitSet.Name + "' has no limits for test " + testId + ".");
            }
            ComplianceLimits limits = limit.PassLimits;
            bool hasMin = limits.IsMinType() && !string.IsNullOrEmpty(limits.Min);
            bool hasMax = limits.IsMaxType() && !string.IsNullOrEmpty(limits.Max);
            return new TestLimits(hasMin, hasMin ? mParse(limits.Min) : 0.0, hasMax, hasMax ? mParse(limits.Max) : 0.0, limits.IsInclusive());
        }

        private static string mOfficialPath(string name)
        {
            return new LimitModel(null, null).GetOfficialLimitSetFullPath(name);
        }

        // LimitModel reads and validates the file; it tells the user why a set is refused.
        private static TestLimitSet mLoad(string path)
        {
            TestLimitSet limitSet = LimitModel.GetLimitSet(path);
            if (!limitSet.IsValid)
            {
                throw new ArgumentException("The limit set " + path + " cannot be activated.");
            }
            return limitSet;
        }

        private static double mParse(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
