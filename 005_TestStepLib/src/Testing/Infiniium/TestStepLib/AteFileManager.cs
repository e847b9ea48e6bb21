using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using Agilent.Infiniium.AppFW.Remote;

namespace TestStepLib
{
[Serializable]
public class AteFileManager
{
    /// <summary>
    /// The current persistence scheme version.
    /// </summary>
    private const int CURRENT_PERSISTENCE_VERSION = 3;

    /// <summary>
    /// The ATE file manager is serialized/deserialized to/from this data file.
    /// </summary>
    private const string PERSISTENCE_FILENAME = "files.dat";

    /// <summary>
    /// The file prefix used in version 0 of the persistence.
    /// </summary>
    private const string FORMAT0_FILE_PREFIX = "report_files_";

    /// <summary>
    /// The element name used by file formats 1a and earlier.
    /// </summary>
    private const string FORMAT1A_VERSION_ELEMENT = "mPersistenceVersion";

    /// <summary>
    /// The element name stored in all url files describing the version used
    /// to write them.
    /// </summary>
    private const string VERSION_ELEMENT = "Version";

    /// <summary>
    /// Serialized as the Version element that GetVersion reads, so the field name must stay equal
    /// to VERSION_ELEMENT.
    /// </summary>
    public int Version = CURRENT_PERSISTENCE_VERSION;
    private ArrayList mTestFilesAssociations = new ArrayList();
    /// <summary>
    /// XmlSerializer writes this array, not the ArrayList. It is filled only by
    /// PrepareForSerialization and read back by RestoreAfterDeserialization.
    /// </summary>
    private TestFilesAssociation[] mSerializableTestFilesAssociations; // for serialization.
    public TestFilesAssociation[] TestFilesAssociations
    {
        get
        {
            return mSerializableTestFilesAssociations;
        }
        set
        {
            mSerializableTestFilesAssociations = value;
        }
    }

    private static AteFileManager s_obj = new AteFileManager();
    public static AteFileManager Instance
    {
        get
        {
            return s_obj;
        }
    }

    private GeneratedFileSaveStatus mGeneratedFileSaveStatus = new GeneratedFileSaveStatus();
    public GeneratedFileSaveStatus GeneratedFileSaveStatus { get { return mGeneratedFileSaveStatus; } }

    // callers create the file after using this function as its name.
    public string MakeDecoratedFileName(Test test, string basicName)
    {
        if (test == null)
        {
            return basicName;
        }
        string prefixToUse = MakeTestTrialPrefix(test);
        // Avoids prefixing a name that is already decorated for this test and trial.
        if (basicName.StartsWith(prefixToUse))
        {
            return basicName;
        }
        string name = StringUtils.ReplaceIllegalFileNameChars(MakeTestTrialPrefix(test) + basicName);
        return name;

    }
    // caller creates the file after using this function as its full name.
    public string MakeDecoratedPathFileName(Test test, string basicName)
    {
        string path = Path.Combine(Settings.GetInstance().ReportFilesDir, MakeDecoratedFileName(test, basicName));
        return path;
    }

    public void RegisterFileForDeletion(Test test, string fullPath)
    {
        if (test == null)
        {
            return;
        }
        bool associationFound = false;
        // Associations are created only when none matches, so each test ID appears at most once.
        foreach (TestFilesAssociation tfa in mTestFilesAssociations)
        {
            if (tfa.TestID == test.Header.ID)
            {
                tfa.AddFile(test, fullPath);
                associationFound = true;
            }
        }
        if (!associationFound)
        {
            TestFilesAssociation tfa = new TestFilesAssociation(test.Header.ID);
            tfa.AddFile(test, fullPath);
            mTestFilesAssociations.Add(tfa);
        }
    }
    public void RegisterFileForEndOfRunDeletion(string fullPath)
    {
        mFilesToDeleteAtEndOfRun.Add(fullPath);
    }
    private void mPurgeInvalidEntries()
    {
        foreach (TestFilesAssociation tfa in mTestFilesAssociations)
        {
            tfa.PurgeInvalidEntries();
        }
    }

    public void Save(string dir)
    {
        // Purge before copying to the array, so purged entries are not written.
        mPurgeInvalidEntries();
        PrepareForSerialization();
        string pathFile = Path.Combine(dir, PERSISTENCE_FILENAME);
        TextWriter writer = new StreamWriter(pathFile);
        try
        {
            XmlSerializer ser = new XmlSerializer(typeof(AteFileManager));
            ser.Serialize(writer, this);
        }
        finally
        {
            writer.Close();
        }
    }

    /// <summary>
    /// Load the DT file.  If it's an old format, also
    /// convert to the current format and write the converted data back to the file.
    /// This load fully supports legacy format, but the file is converted to the current
    /// version when legacy format is detected.
    /// </summary>
    /// <param name="pathName"></param>
    /// <returns>true if successful.</returns>
    public bool Load(string pathName)
    {
        string pathFile = Path.Combine(pathName, PERSISTENCE_FILENAME);
        string versionString = GetVersion(pathFile);
        bool success;
        if (versionString == CURRENT_PERSISTENCE_VERSION.ToString())
        {
            // Load is an instance method, but this replaces the static singleton with a freshly
            // deserialized object. Anyone still holding the previous Instance keeps the old data.
            success = LoadCurrentVersion(ref s_obj, pathFile);
        }
        else
        {
            // Legacy data is read into this instance, not a new one. Saving it straight away
            // rewrites files.dat with a Version of 3, so the next Load takes the current-format
            // path.
            success = LoadLegacyVersion(pathName, versionString);
            if (success)
            {
                Save(pathName);
            }
        }
        return success;
    }
    public void OnRunEnded()
    {
        mPurgeExpiredFiles();
    }
    private void mPurgeExpiredFiles()
    {
        foreach (string fileToDelete in mFilesToDeleteAtEndOfRun)
        {
            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }
        }
        // Cleared after the loop because the list cannot change during enumeration. If File.Delete
        // throws, the list is left as it was.
        mFilesToDeleteAtEndOfRun.Clear();
    }

    List<string> mFilesToDeleteAtEndOfRun = new List<string>();

    /// <summary>
    /// The test ID, the one-based trial number and the test name, each followed by '_'.
    /// </summary>
    /// <param name="test"></param>
    /// <returns></returns>
    internal string MakeTestTrialPrefix(Test test)
    {
        // For example, ID 12, zero-based trial 0 and name "Jitter" give "12_1_Jitter_".
        return test.Header.ID + "_" + (test.CurrentZeroBasedTrialNum + 1L) + "_" + test.Header.Name + "_";
    }

    /// <summary>
    /// Deletes files for testID and removes it from our list of managed tests.
    /// </summary>
    /// <param name="testID"></param>
    internal void DeleteFilesForTestID(int testID)
    {
        foreach (TestFilesAssociation tfa in mTestFilesAssociations)
        {
            if (tfa.TestID == testID)
            {
                tfa.DeleteAllFiles();
                // Removing while enumerating is only allowed because the loop breaks straight
                // away. Continuing would throw InvalidOperationException.
                mTestFilesAssociations.Remove(tfa);
                break;
            }
        }
    }

    /// <summary>
    /// Deletes all unmanaged urls created for test after trial.
    /// </summary>
    /// <param name="testID"></param>
    /// <param name="trial">The zero-based trial number.</param>
    internal void DeleteFilesForTestIDTrial(int testID, long trial)
    {
        foreach (TestFilesAssociation tfa in mTestFilesAssociations)
        {
            if (tfa.TestID == testID)
            {
                tfa.DeleteFilesForTrial(trial);
                break;
            }
        }
    }

    internal int MaxNumTrialsInFile(string path)
    {
        string pathFile = Path.Combine(path, PERSISTENCE_FILENAME);
        string versionString = GetVersion(pathFile);
        if (versionString != CURRENT_PERSISTENCE_VERSION.ToString())
        {
            // Any non-current format, including a missing file (reported as "0"), yields
            // int.MaxValue.
            return int.MaxValue;
        }
        AteFileManager tempFileManager = new AteFileManager();
        // On a failed load tempFileManager is reset to an empty manager, so the result is 0.
        LoadCurrentVersion(ref tempFileManager, pathFile);
        int maxTrials = tempFileManager.MaxNumTrials();
        return maxTrials;
    }

    /// <summary>
    /// To be used by only loaded instances as part of the legacy file persistence.
    /// </summary>
    /// <param name="testID"></param>
    /// <param name="fullPath"></param>
    private void mRegisterFileForDeletion(int testID, string fullPath)
    {
        bool associationFound = false;
        foreach (TestFilesAssociation tfa in mTestFilesAssociations)
        {
            if (tfa.TestID == testID)
            {
                tfa.AddFile(fullPath);
                associationFound = true;
            }
        }
        if (!associationFound)
        {
            TestFilesAssociation tfa = new TestFilesAssociation(testID);
            tfa.AddFile(fullPath);
            mTestFilesAssociations.Add(tfa);
        }

    }

    private void PrepareForSerialization()
    {
        foreach (TestFilesAssociation tfa in mTestFilesAssociations)
        {
            tfa.PrepareForSerialization();
        }
        mSerializableTestFilesAssociations = (TestFilesAssociation[])
            mTestFilesAssociations.ToArray(typeof(TestFilesAssociation));
    }

    private bool LoadCurrentVersion(ref AteFileManager ateFileManager, string persistencePathFile)
    {
        bool loadSucceeded = false;
        TextReader reader = null;
        try
        {
            reader = new StreamReader(persistencePathFile);
            XmlSerializer ser = new XmlSerializer(typeof(AteFileManager));
            // Deserialize builds a new object whose field initializers run, so its ArrayList
            // starts empty and is filled from the array below.
            ateFileManager = (AteFileManager)ser.Deserialize(reader);
            ateFileManager.RestoreAfterDeserialization();
            loadSucceeded = true;
        }
        catch (FileNotFoundException) { }
        catch (InvalidOperationException) { }
        catch (NullReferenceException) { }
        catch (SerializationException) { }
        finally
        {
            if (reader != null)
            {
                reader.Close();
            }
        }
        if (!loadSucceeded)
        {
            ateFileManager = new AteFileManager();
        }
        return loadSucceeded;
    }

    /// <summary>
    /// Restores the structures not supported by XML deserialization.
    /// </summary>
    private void RestoreAfterDeserialization()
    {
        foreach (TestFilesAssociation tfaDeserialized in mSerializableTestFilesAssociations)
        {
            mTestFilesAssociations.Add(tfaDeserialized);
        }
        foreach (TestFilesAssociation tfa in mTestFilesAssociations)
        {
            tfa.RestoreAfterDeserialization();
        }
        // The in-memory object is always marked current after loading.
        Version = CURRENT_PERSISTENCE_VERSION;
    }

    /// <summary>
    /// Returns true if successful.
    /// Automatically converts the file to the current format.
    /// The versions supported for legacy format are "0", "1a", "1", and "2".
    /// </summary>
    /// <param name="path">The directory containing the data file.</param>
    /// <param name="versionInFile">The version found in the data file.</param>
    /// <returns>True on success.</returns>
    private bool LoadLegacyVersion(string path, string versionInFile)
    {
        // Legacy loading replaces any associations already held.
        mTestFilesAssociations.Clear();
        if (versionInFile == "0")
        {
            // It stored the files in the same folder as the data.
            // Move the files into the report_files folder and change their tags
            // from report_files_ to report_files\.
            string[] files = Directory.GetFiles(path, FORMAT0_FILE_PREFIX + "*.*");
            foreach (string file in files)
            {
                // For example, "report_files_12_1_Jitter_eye.png" becomes "12_1_Jitter_eye.png".
                string image = Path.GetFileName(file).Remove(0, FORMAT0_FILE_PREFIX.Length);

                // Move to report files directory.
                string destFileName = Path.Combine(Settings.GetInstance().ReportFilesDir, image);
                File.Move(file, destFileName);
                try
                {
                    // Legacy entries are registered by file name only, as in LoadFromLegacyFile.
                    mRegisterFileForDeletion(ExtractTestID(image), image);
                }
                catch (ArgumentException)
                {
                    // Can't extract test ID from file, so discard it.
                }
            }
            // Replace the references in report.dat contents to new tag.
            string reportFileName = Path.Combine(Settings.GetInstance().ProjectDir, "report.dat");
            // report.dat must exist in the project folder. Otherwise FileNotFoundException leaves
            // Load after the files have already been moved.
            StreamReader reader = new StreamReader(reportFileName);
            string contents = reader.ReadToEnd();
            reader.Close();
            StreamWriter reporterWriter = new StreamWriter(reportFileName);
            reporterWriter.Write(contents.Replace(FORMAT0_FILE_PREFIX, @"report_files\"));
            reporterWriter.Close();
            return true;
        }
        else // persistence version "1a", "1" or "2"
        {
            string persistencePathFile = Path.Combine(path, PERSISTENCE_FILENAME);
            if (!File.Exists(persistencePathFile))
            {
                return false;
            }
            if (versionInFile == "1a")
            {
                LoadFromLegacyFile(persistencePathFile, "mTestID", // tags no longer prefixed with "m" in version 2.
                    "mSerializedPathFileNames");
                return true;
            }
            if (versionInFile == "1")
            {
                LoadFromLegacyFile(persistencePathFile, "TestID",
                    "PathFileNames");
                return true;
            }
            if (versionInFile == "2")
            {
                LoadFromLegacyFile(persistencePathFile, "TestID",
                    "FileNames");
                return true;
            }
            // Unknown version strings fail, and Load then does not save.
            return false;
        }
    }

    private void LoadFromLegacyFile(string fullPath, string testIDElement, string fileNameElement)
    {
        XmlTextReader reader = new XmlTextReader(fullPath);
        // No external DTD or entity is fetched while reading.
        reader.XmlResolver = null;
        bool readingTestID = false;
        bool readingFileName = false;
        int testID = 0;
        while (reader.Read())
        {
            reader.MoveToElement();
            if (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.LocalName == testIDElement)
                {
                    readingTestID = true;
                }
                else if (reader.LocalName == fileNameElement)
                {
                    readingFileName = true;
                }
            }
            if (reader.NodeType == XmlNodeType.Text)
            {
                if (readingTestID)
                {
                    // A non-numeric ID throws FormatException out of Load. Each ID element must
                    // come before its file names, because every file name is registered under the
                    // last ID read.
                    testID = int.Parse(reader.Value);
                }
                if (readingFileName)
                {
                    mRegisterFileForDeletion(testID, Path.GetFileName(reader.Value));
                }

            }
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                if (reader.LocalName == testIDElement)
                {
                    readingTestID = false;
                }
                else if (reader.LocalName == fileNameElement)
                {
                    readingFileName = false;
                }
            }
        }
        reader.Close();
    }

    private int MaxNumTrials()
    {
        int maxNumTrials = 0;
        foreach (TestFilesAssociation tfa in mTestFilesAssociations)
        {
            int numTrialsInAssociation = tfa.NumTrials;
            if (numTrialsInAssociation > maxNumTrials)
            {
                maxNumTrials = numTrialsInAssociation;
            }
        }
        return maxNumTrials;
    }

    private int ExtractTestID(string imagePathFileName)
    {
        // For "12_1_Jitter_eye.png" the first part gives 12. A number too large for int throws
        // OverflowException, which is not converted.
        string[] splitter = Path.GetFileNameWithoutExtension(imagePathFileName).Split('_');
        try
        {
            int testID = int.Parse(splitter[0]);
            return testID;
        }
        catch (FormatException)
        {
            // Turned into ArgumentException so the format-0 loop can skip such files.
            throw new ArgumentException("Cannot determine test ID from filename.");
        }
    }

    private string GetVersion(string pathFileName)
    {
        // A missing files.dat counts as format 0, whose data sat beside files.dat as report_files_
        // files.
        string versionString = "0";
        XmlDocument xdoc = new XmlDocument();
        xdoc.XmlResolver = null;
        xdoc.PreserveWhitespace = true;
        if (File.Exists(pathFileName))
        {
            try
            {
                xdoc.Load(pathFileName);
            }
            catch (XmlException)
            {
                // A files.dat that is not well-formed XML is reported as current.
                // LoadCurrentVersion then fails on it and leaves an empty manager.
                return CURRENT_PERSISTENCE_VERSION.ToString();
            }
            // Format 1a is recognised by its old element name and is checked before Version,
            // because Version may be absent there.
            XmlNodeList xPersistenceVersionNode = xdoc.GetElementsByTagName(FORMAT1A_VERSION_ELEMENT);
            if (xPersistenceVersionNode.Count > 0)
            {
                versionString = "1a";
            }
            else
            {
                XmlNode xVersionNode = xdoc.GetElementsByTagName(VERSION_ELEMENT).Item(0);
                // A file with no Version element is treated as current.
                versionString = (xVersionNode != null) ? xVersionNode.InnerText : CURRENT_PERSISTENCE_VERSION.ToString();
            }
        }
        return versionString;
    }
}
}
