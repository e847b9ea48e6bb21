/*
 * Shows a report in a WebBrowser and keeps its own back and forward URL history in a fixed array,
 * with a count of used slots and an index to the entry on screen. Every navigation is posted
 * through BeginInvoke to the thread that owns the browser's parent control. When a report path
 * contains "report.html#", the page is first loaded without the fragment. A one-time
 * DocumentCompleted handler then navigates to the full path and resets the history to that single
 * entry. Back and forward only move the index and re-navigate. Printing and saving go directly to
 * the browser's dialogs.
 */
using System;
using System.Windows.Forms;
using RalroTra;

namespace TestStepLib
{
    public class WebReport
    {
        private const int MAX_HISTORY = 512;

        // The report path
        private string mReportPath;

        // HTML Viewer
        private WebBrowser mBrowser;

        // Caching and History properties
        private string[] mURLHistory = new string[MAX_HISTORY];
        /// <summary>
        /// Entries 0 to mNHistoryEntries-1 are in use, and mCurrentHistoryIndex is the one on
        /// screen.
        /// </summary>
        private int mNHistoryEntries;
        private int mCurrentHistoryIndex;
        

        /// <summary>
        /// evaluator to get variable from
        /// </summary>
        private Evaluator mEvaluator;

        public delegate void NavigationChangeHandler(object sender, EventArgs e);
        public delegate void VoidStr(string str);

        public WebReport(WebBrowser Browser, Evaluator Evaluator)
        {
            mEvaluator = Evaluator;
            mBrowser = Browser;
            mClearHistory();
        }

        /// <summary>
        /// Drops the entries after the current one: with 5 entries and index 2, slots 3 and 4 are
        /// nulled and the count becomes 3.
        /// </summary>
        private void mClearFutureHistory()
        {
            // Start clearing one after the current item - remove forward history
            for (int i = mCurrentHistoryIndex + 1; i < mNHistoryEntries; i++)
            {
                mURLHistory[i] = null;
            }

            // Set the current number of entries equal to the current index + 1
            mNHistoryEntries = mCurrentHistoryIndex + 1;
        }

        /// <summary>
        /// Clear the current item pointers
        /// </summary>
        private void mClearHistory()
        {
            // Starts at mNHistoryEntries, one slot past the last used entry, and nulls down to
            // slot 0.
            for (int i = mNHistoryEntries; i >= 0; i--)
            {
                mURLHistory[i] = null;
            }

            mNHistoryEntries = 0;

            // Clear the history index pointer
            mCurrentHistoryIndex = 0;
        }

        private void AddHistory(string url)
        {
            // Skipped while mInternalNavigate is set, so back and forward moves do not record
            // themselves. The URL is appended at the end and becomes the current entry.
            if (url != null && mNHistoryEntries <= MAX_HISTORY && !mInternalNavigate) // only 512 levels of history
            {
                mURLHistory[mNHistoryEntries] = (string)url.Clone();
                mNHistoryEntries++;

                mCurrentHistoryIndex = mNHistoryEntries - 1;
            }
        }

        public void SetReport(string report)
        {
            mReportPath = report;
        }

        private string UrlEncode(string url)
        {
            string encoded = url;
            return encoded;
        }

        private void mInUiNavigateTo(string url)
        {
            try
            {
                // The wait cursor is restored in the finally block even if Navigate throws.
                mBrowser.Parent.Cursor = Cursors.WaitCursor;
                string u = url;
                if (url == null) u = ""; // otherwise Internet Explorer will navigate to File of Type:Document
                if (null != u)
                {
                    mInternalNavigate = true;
                    mBrowser.Navigate(UrlEncode(url));
                }
            }
            finally
            {
                mBrowser.Parent.Cursor = Cursors.Default;
            }

        }



        private void mNavigateTo(string url)
        {
            // BeginInvoke returns at once, so callers may run off the UI thread and the navigation
            // happens later on the control's thread.
            VoidStr del = mInUiNavigateTo;
            object[] aargs = new object[] { url };
            ((System.Windows.Forms.Control)mBrowser.Parent).BeginInvoke(
                del,
                aargs);
        }

        public void NavigateToReport()
        {
            // For example, "C:\r\report.html#s5" first loads "C:\r\report.html". The handler
            // attached here then goes to the full path once that page has finished loading.
            if (mReportPath != null && mReportPath.Contains("report.html#"))
            {
                // in this case, waiting until document contents are completely loaded before navigating to hash name 
                mBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(MBrowser_OnDocumentCompleted);
                string sub = mReportPath.Substring(0, mReportPath.IndexOf("#"));
                mNavigateTo(sub);
            }
            else
            {
                mNavigateToReport();
            }
        }

        private void mNavigateToReport()
        {
            mNavigateTo(mReportPath);

            // After this, the history holds only the report path, so CanGoBack and CanGoForward
            // both return false.
            mClearHistory();
            AddHistory(mReportPath);
        }

        private void MBrowser_OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The handler detaches itself first, so later page loads do not navigate again.
            mBrowser.DocumentCompleted -= MBrowser_OnDocumentCompleted;
            mNavigateToReport();
        }

        public bool CanGoBack()
        {
            return mCurrentHistoryIndex > 0;
        }

        public bool CanGoForward()
        {
            return mCurrentHistoryIndex < mNHistoryEntries - 1;
        }

        public void View()
        {
            this.NavigateToReport();
        }

        public void PromptSaveMHT()
        {
            UserMsg.Tell("To create a single-file report that can be displayed on another computer,\n"
                + "select 'Save as type = Web Archive, single file (.mht)' in the next Internet Explorer dialog.\n\n"
                + "Note: Due to a .mht format limitation, single-file reports will not contain hyperlinks in the "
                + "summary table. To get hyperlinks, press cancel in the next dialog and choose option:\n"
                + @"File->Export Results->HTML->Multi-File.", UserMsg.EMsgType.Info);
            mBrowser.ShowSaveAsDialog();
        }

        private void mNavigateToCurrent()
        {
            mNavigateTo(mURLHistory[mCurrentHistoryIndex]);
        }

        bool mInternalNavigate = false;

        public void NavigateBack()
        {
            // The flag is set even when there is no earlier entry and nothing navigates.
            mInternalNavigate = true;
            if (mCurrentHistoryIndex > 0)
            {
                mCurrentHistoryIndex--;

                mNavigateToCurrent();
            }
        }

        public void NavigateForward()
        {
            mInternalNavigate = true;
            if (mCurrentHistoryIndex < mNHistoryEntries - 1)
            {
                mCurrentHistoryIndex++;

                mNavigateToCurrent();
            }
        }

        public void Print(bool Prompt)
        {
            // With a prompt, the dialog handles printing and the method returns; without one, the
            // page is printed at once.
            if (Prompt)
            {
                mBrowser.ShowPrintDialog();
                return;
            }

            mBrowser.Print();
        }

        public void SaveAs()
        {
            mBrowser.ShowSaveAsDialog();
        }

        public void PrintPreview()
        {
            mBrowser.ShowPrintPreviewDialog();
        }

        public void PageSetup()
        {
            mBrowser.ShowPageSetupDialog();
        }

    }
}
