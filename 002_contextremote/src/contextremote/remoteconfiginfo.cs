/*
 * Describes one user configuration setting as an immutable serializable record. It holds the
 * setting's GUI location, variable name, allowed values, label and description, plus flags for
 * debug-only use and for inclusion in remote documentation. The constructor flattens newlines in
 * the description, and ToString writes a space-separated summary that leaves out both flags.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that represents a user configuration value.
    /// </summary>
    [Serializable]
    public class ConfigInfo
    {
        [Browsable( false )]
        public ConfigInfo( string guiLocation, string variable, ReadOnlyCollection<string> values, string label, string description, bool debugOnly, bool includeInRemoteDocs )
        {
            this.mGuiLocation = guiLocation;
            this.mVariable = variable;
            // The collection is kept as passed. ToString loops over it, so a null value here makes
            // ToString throw.
            this.mValues = values;
            this.mLabel = label;
            this.mDescription = description;
            if ( !string.IsNullOrEmpty( mDescription ) )
            {
                // Uses the same flattening as test descriptions: '\n' becomes a space, while null
                // or empty descriptions stay as given.
                mDescription = mDescription.Replace( '\n', ' ' );
            }
            this.mDebugOnly = debugOnly;
            this.mIncludeInRemoteDocs = includeInRemoteDocs;
        }

        private readonly bool mDebugOnly;
        private readonly string mGuiLocation;
        private readonly string mLabel;
        private readonly string mDescription;
        private readonly ReadOnlyCollection<string> mValues;
        private readonly string mVariable;
        private readonly bool mIncludeInRemoteDocs;

        public string Description
        {
            get { return mDescription; }
        }

        public bool DebugOnly
        {
            get { return mDebugOnly; }
        }

        public string Label
        {
            get { return mLabel; }
        }

        public string GuiLocation
        {
            get { return mGuiLocation; }
        }

        public ReadOnlyCollection<string> Values
        {
            get { return mValues; }
        }

        public string Variable
        {
            get { return mVariable; }
        }

        public override string ToString() 
        {
            string retStr = "GUI Location=" + GuiLocation +
                            " Label=" + Label +
                            " Variable=" + Variable +
                            " Values="; 
            // Values {"On","Off"} produce "Values=On,Off" after the trailing comma is trimmed, and
            // an empty collection leaves "Values=".
            foreach (string value in Values)
            {
                retStr += value + ",";
            }
            retStr = retStr.TrimEnd( ',' );
            retStr += " Description=" + Description;

            return retStr;
        }

        [Browsable( false )]
        public bool IncludeInRemoteDocs
        {
            get { return mIncludeInRemoteDocs; }
        }
    }
}
