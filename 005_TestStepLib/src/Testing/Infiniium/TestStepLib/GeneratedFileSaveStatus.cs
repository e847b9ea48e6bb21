using System;

namespace TestStepLib
{
    /// <summary>
    /// The save status of the files that the tests generate (screen images, waveform and data
    /// files) and that AteFileManager keeps track of: whether files were generated since the
    /// project was last saved.
    /// </summary>
    [Serializable]
    public class GeneratedFileSaveStatus
    {
        private bool mUnsavedFilesExist;

        /// <summary>True when files were generated since the last save.</summary>
        public bool UnsavedFilesExist
        {
            get { return mUnsavedFilesExist; }
        }

        /// <summary>Notes that a test generated a file.</summary>
        public void OnFileGenerated()
        {
            mUnsavedFilesExist = true;
        }

        /// <summary>Notes that the generated files were saved with the project.</summary>
        public void OnSaved()
        {
            mUnsavedFilesExist = false;
        }
    }
}
