using TestStepLib;

namespace ZenriVio.Framework
{
    /// <summary>
    /// What the framework knows of the application.
    /// </summary>
    public class AppInfo
    {
        private bool mForceReleaseVersion;

        /// <summary>
        /// When set, the framework treats the application as a released version (AppDebug.ReleaseStatus),
        /// whatever its own version says.
        /// </summary>
        public bool ForceReleaseVersion
        {
            get { return mForceReleaseVersion; }
            set
            {
                mForceReleaseVersion = value;
                if (value)
                {
                    AppDebug.ReleaseStatus = AppDebug.ProductReleaseStatus.RELEASED;
                }
            }
        }
    }
}
