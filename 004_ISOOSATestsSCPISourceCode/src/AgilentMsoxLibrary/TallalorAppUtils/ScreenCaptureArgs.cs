/*
 * Holds the inputs for a screen capture: the Sicl object in IO, a full path, a relative path and a
 * report files directory. The properties only store and return their fields, with no checking.
 */
#region


#endregion

namespace RalroTra.Utilities
{
    public class ScreenCaptureArgs
    {
        private Sicl mIO;
        private string mFullPath;
        private string mRelPath;
        private string mReportFilesDir;

        public Sicl IO
        {
            get { return mIO; }
            set { mIO = value; }
        }

        public string FullPath
        {
            get { return mFullPath; }
            set { mFullPath = value; }
        }

        public string RelPath
        {
            get { return mRelPath; }
            set { mRelPath = value; }
        }

        public string ReportFilesDir
        {
            get { return mReportFilesDir; }
            set { mReportFilesDir = value; }
        }
    }
}
