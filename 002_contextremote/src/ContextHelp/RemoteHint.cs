/*
 * Holds the remote-interface help text of one control. ContextHelp.DisplayRemoteHint reads it when
 * ShowRemoteHint is set and a hint is present. It picks the Arsl pair or the CSharp pair of
 * commands by the active RemoteLanguage and joins that pair and Values with line breaks.
 */
using System;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote.ContextHelp
{
    /// <summary>
    /// The remote-interface help text for one control: commands in each language,
    /// option discovery commands and the values that may be used.
    /// </summary>
    [Serializable]
    [Browsable(false)]
    public class RemoteHint
    {
        /// <summary>
        /// Each part starts as an empty string. A part left unset shows as an empty line.
        /// </summary>
        private string mArslCommands = string.Empty;
        private string mCSharpCommands = string.Empty;
        private string mArslOptionCommands = string.Empty;
        private string mCSharpOptionCommands = string.Empty;
        private string mValues = string.Empty;

        public string ArslCommands
        {
            get { return mArslCommands; }
            set { mArslCommands = value; }
        }

        public string CSharpCommands
        {
            get { return mCSharpCommands; }
            set { mCSharpCommands = value; }
        }

        public string ArslOptionCommands
        {
            get { return mArslOptionCommands; }
            set { mArslOptionCommands = value; }
        }

        public string CSharpOptionCommands
        {
            get { return mCSharpOptionCommands; }
            set { mCSharpOptionCommands = value; }
        }

        public string Values
        {
            get { return mValues; }
            set { mValues = value; }
        }
    }
}
