using TestStepLib.Objects;

namespace ZenriVio.Framework
{
    /// <summary>
    /// The framework as an application plug-in sees it: the run, the analysis against the limit sets
    /// and the application's information.
    /// </summary>
    public static class FW
    {
        private static readonly Analysis sAnalysis = new Analysis();
        private static readonly AppInfo sAppInfo = new AppInfo();

        /// <summary>The running test's report, progress and stop flag.</summary>
        public static IRun Run
        {
            get { return RunMgr.I; }
        }

        public static Analysis Analysis
        {
            get { return sAnalysis; }
        }

        public static AppInfo AppInfo
        {
            get { return sAppInfo; }
        }
    }
}
