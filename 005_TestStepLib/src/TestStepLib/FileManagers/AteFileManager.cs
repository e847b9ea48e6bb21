/*
 * Tracks the files recorded for one test, holding trial-less paths in one list and per-trial paths
 * in TrialFilesAssociation groups, and can delete or prune them. At run time the ArrayLists hold
 * the data, while the FileNames and TrialFilesAssociations arrays only mirror them for XML
 * serialization. PrepareForSerialization must run before writing so the arrays are filled,
 * children first. RestoreAfterDeserialization must run after reading so the lists, and NumTrials,
 * reflect the loaded data. AddFile sorts a path into a trial group either by a test's trial prefix
 * or by numbers parsed from the file name.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;

namespace TestStepLib
{
    /// <summary>
    /// Summary description for TestFilesAssociation.
    /// </summary>
    /// 
    [Serializable()]
    public class TestFilesAssociation
    {
        public int TestID;

        //------------------------------------------------------
        private System.Collections.ArrayList mFileNames = new System.Collections.ArrayList();

        //------------------------------------------------------
        // SerializeabeArrayList is not supported by .net, so add a serializeable list here,
        // and populate it at serialization time.
        private string[] mSerializableFileNames;
        /// <summary>
        /// Returns the array copy, not the live list, so it reflects mFileNames only as of the last
        /// PrepareForSerialization; the setter fills the array and leaves the list untouched until
        /// RestoreAfterDeserialization.
        /// </summary>
        public string[] FileNames
        {
            get
            {
                return mSerializableFileNames;
            }
            set
            {
                mSerializableFileNames = (string[])value;
            }
        }

        //------------------------------------------------------
        private System.Collections.ArrayList mTrialFilesAssociations = new System.Collections.ArrayList();

        //------------------------------------------------------
        // SerializeabeArrayList is not supported by .net, so add a serializeable list here,
        // and populate it at serialization time.
        private TrialFilesAssociation[] mSerializableTrialFilesAssociations;
        public TrialFilesAssociation[] TrialFilesAssociations
        {
            get
            {
                return mSerializableTrialFilesAssociations;
            }
            set
            {
                mSerializableTrialFilesAssociations = (TrialFilesAssociation[])value;
            }
        }

        //------------------------------------------------------
        public int NumTrials
        {
            // Counts the runtime list, not the serialized array, so a freshly deserialized object
            // reports 0 until RestoreAfterDeserialization runs.
            get
            {
                return mTrialFilesAssociations.Count;
            }
        }

        //------------------------------------------------------
        public TestFilesAssociation()
        {
        }

        //------------------------------------------------------
        internal TestFilesAssociation( int testID )
        {
            TestID = testID;
        }

        //------------------------------------------------------
        internal void AddFile( Test test, string fullPath )
        {
            // A path containing the test's trial prefix is filed under the test's current
            // zero-based trial number; any other path goes to the trial-less list.
            if ( ContainsTrialInfo( test, fullPath ) )
            {
                AddFile( test.CurrentZeroBasedTrialNum, fullPath );
            }
            else
            {
                // Duplicates are skipped here, unlike in AddFile(string).
                if ( !mFileNames.Contains( fullPath ) )
                {
                    mFileNames.Add( fullPath );
                }
            }
        }

        //------------------------------------------------------
        internal void AddFile( string fullPath )
        {
            int trial = ExtractTrialInfo( fullPath );
            // ExtractTrialInfo returns 0 when the name carries no trial, so only positive trials
            // are grouped.
            if ( trial > 0 )
            {
                AddFile( (long)trial, fullPath );
            }
            else
            {
                // No duplicate check on this path, so the same file can be listed twice.
                mFileNames.Add( fullPath );
            }
        }

        //------------------------------------------------------
        internal void DeleteFilesForTrial( long trial )
        {
            foreach ( TrialFilesAssociation trialFiles in mTrialFilesAssociations )
            {
                if ( trialFiles.Trial == trial )
                {
                    trialFiles.DeleteAllFiles();
                    mTrialFilesAssociations.Remove( trialFiles );
                    // Breaking right after Remove is required, because changing the ArrayList
                    // invalidates the foreach enumerator; only the first matching group is
                    // removed.
                    break;
                }
            }
        }

        //------------------------------------------------------
        internal void DeleteAllFiles()
        {
            foreach ( string fileName in mFileNames )
            {
                if ( File.Exists( fileName ) )
                {
                    File.Delete( fileName );
                }
            }

            mFileNames.Clear();

            // The groups' files are deleted, but the groups themselves stay in the list, so
            // NumTrials is unchanged.
            foreach ( TrialFilesAssociation trialFiles in mTrialFilesAssociations )
            {
                trialFiles.DeleteAllFiles();
            }
        }

        //------------------------------------------------------
        internal void PurgeInvalidEntries()
        {
            foreach ( TrialFilesAssociation trialFiles in mTrialFilesAssociations )
            {
                trialFiles.PurgeInvalidEntries();
            }

            // remove invalid filenames, and then reset the backing
            // list to be the list containing only valid entries.

            System.Collections.ArrayList newFileNames = new System.Collections.ArrayList();

            // Builds a new list rather than removing entries in place, which would break the
            // enumeration.
            foreach ( string fileName in mFileNames )
            {
                if ( File.Exists( fileName ) )
                {
                    newFileNames.Add( fileName );
                }
            }

            mFileNames = newFileNames;   // reset temp list to replace list with only verified entries

        }

        //------------------------------------------------------
        internal void PrepareForSerialization()
        {
            // prepare the child for serialization first
            foreach (TrialFilesAssociation tfa in mTrialFilesAssociations)
            {
                // Children go first so their own arrays are filled before this object's array is
                // built from them.
                tfa.PrepareForSerialization();
            }

            mSerializableFileNames = (string[])mFileNames.ToArray(typeof(string));
            mSerializableTrialFilesAssociations = (TrialFilesAssociation[])mTrialFilesAssociations.ToArray(typeof(TrialFilesAssociation));
        }

        //------------------------------------------------------
        internal void RestoreAfterDeserialization()
        {
            // restore the serializeable values to arraylist representation for easy usage.
            foreach (string s in mSerializableFileNames)
            {
                // Appends to the existing lists, so calling this twice duplicates entries; a null
                // array makes the foreach throw.
                mFileNames.Add(s);
            }
            foreach (TrialFilesAssociation t in mSerializableTrialFilesAssociations)
            {
                mTrialFilesAssociations.Add(t);
            }

            // restore the child for serialization
            foreach (TrialFilesAssociation tfa in mTrialFilesAssociations)
            {
                tfa.RestoreAfterDeserialization();
            }

        }

        //------------------------------------------------------
        private int ExtractTrialInfo( string pathFileName )
        {
            int trial = 0;

            string fileName = Path.GetFileName( pathFileName );

            // Example: "12_3_data.xml" splits into three tokens, both leading tokens parse, and 3
            // is returned.
            string[] tokens=fileName.Split('_');
            if ( tokens != null && tokens.GetLength(0) > 2 )
            {
                // The second TryParse overwrites trial, so the value returned is the second token;
                // any failed parse leaves trial at 0, as does a name with two or fewer tokens.
                if ( int.TryParse( tokens[0], out trial ) && int.TryParse( tokens[1], out trial ) )
                {
                    return trial;
                }
            }
            return trial;
        }

        //------------------------------------------------------
        private void AddFile( long trial, string fullPath )
        {
            bool trialFound = false;
            TrialFilesAssociation candidateTFA;

            // The loop does not break, so every group with this trial number gets the file.
            foreach ( TrialFilesAssociation trialFiles in mTrialFilesAssociations )
            {
                if ( trialFiles.Trial == trial )
                {
                    trialFiles.AddFile( fullPath );
                    trialFound = true;
                }
            }

            // The first file for an unseen trial creates its group.
            if ( !trialFound )
            {
                candidateTFA = new TrialFilesAssociation( trial );
                candidateTFA.AddFile( fullPath );
                mTrialFilesAssociations.Add( candidateTFA );
            }

        }

        //------------------------------------------------------
        private bool ContainsTrialInfo( Test test, string pathFileName )
        {
            // Relies on AteFileManager producing the same prefix that was used when the file was
            // named.
            string trialDiscriminator = AteFileManager.Instance.MakeTestTrialPrefix( test );

            int indexOfTrial = pathFileName.IndexOf( trialDiscriminator );

            return indexOfTrial >= 0;
        }

    }
}
