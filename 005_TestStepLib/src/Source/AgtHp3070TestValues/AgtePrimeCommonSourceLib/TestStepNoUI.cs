/*
 * Records which files belong to one trial so they can be deleted or pruned together. The working
 * list in mFileNames is not the serialized form; the public FileNames array is, and copying in
 * PrepareForSerialization and RestoreAfterDeserialization bridges the two.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using RalroTra;
using TestStepLib.Objects;
using TestStepLib.Steps;
using TestStepLib.TestPlan;


namespace TestStepLib
{
    #region Serializable Files Associated With a Trial
    [Serializable]
    public class TrialFilesAssociation
    {
        private long mTrial;
        private string[] mSerializableFileNames;
        /// <summary>
        /// Working list of full paths, kept free of duplicates by AddFile.
        /// </summary>
        private System.Collections.ArrayList mFileNames = new ArrayList();

        public long Trial
        {
            get { return mTrial; }
            set { mTrial = value; }
        }

        public string[] FileNames
        {
            get { return mSerializableFileNames; }
            set { mSerializableFileNames = value; }
        }

        public TrialFilesAssociation()
        {
        }

        internal TrialFilesAssociation(long trial)
        {
            mTrial = trial;
        }

        /// <summary>
        /// A path that is already listed is ignored.
        /// </summary>
        internal void AddFile(string fullPath)
        {
            if (mFileNames.Contains(fullPath) == false)
            {
                mFileNames.Add(fullPath);
            }
        }

        /// <summary>
        /// Deletes each listed file that still exists; if File.Delete throws, the list is left
        /// uncleared.
        /// </summary>
        internal void DeleteAllFiles()
        {
            foreach (string filename in mFileNames)
            {
                if (File.Exists(filename) == true)
                {
                    File.Delete(filename);
                }
            }
            mFileNames.Clear();
        }

        /// <summary>
        /// Keeps only the paths whose files still exist.
        /// </summary>
        internal void PurgeInvalidEntries()
        {
            ArrayList validEntries = new ArrayList();

            foreach (string filename in mFileNames)
            {
                if (File.Exists(filename) == true)
                {
                    validEntries.Add(filename);
                }
            }

            mFileNames = validEntries;
        }

        /// <summary>
        /// must be called prior to serialization!
        /// </summary>
        internal void PrepareForSerialization()
        {
            mSerializableFileNames = (String[])mFileNames.ToArray(typeof(String));
        }

        /// <summary>
        /// must be called after deserialization!
        /// </summary>
        internal void RestoreAfterDeserialization()
        {
            // A null FileNames makes this foreach throw; entries are appended to any already
            // present, without the duplicate check that AddFile makes.
            foreach (string filename in mSerializableFileNames)
            {
                mFileNames.Add(filename);
            }
        }
    }
    #endregion
}
