/*
 * Carries the options for selecting a store mode: the mode name and whether unsaved data may be
 * discarded. Parse creates a fresh instance and hands the definition string to
 * RemoteAteUtilities.ParseAndSetProperties, so anything that call leaves unset keeps the defaults.
 * ToString writes the options as semicolon-separated key=value pairs. The static example
 * properties show ARSL and C# forms that use the same two keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that contains options for
    /// calling <see cref="IRemoteAte.SelectStoreMode" />.
    /// <para />
    /// Updated (V3.22): Use the properties of an object of
    /// this class with an instance of the .NET IRemoteAte
    /// interface instead of calling ARSL commands.
    /// </summary>
    [Serializable]
    public class SelectStoreModeOptions
    {
        /// <summary>
        /// Name defaults to an empty string and DiscardUnsaved to false. No validation is applied
        /// to either value.
        /// </summary>
        private string mName = string.Empty;
        private bool mDiscardUnsaved;

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public bool DiscardUnsaved
        {
            get { return mDiscardUnsaved; }
            set { mDiscardUnsaved = value; }
        }

        [Browsable( false )]
        public static SelectStoreModeOptions Parse(string definition)
        {
            // Each call builds a new instance, so nothing from an earlier parse carries over.
            var so = new SelectStoreModeOptions();
            RemoteAteUtilities.ParseAndSetProperties( definition, so );
            return so;
        }

        public override string ToString()
        {
            var retStr = string.Empty;

            // Name "Run" with DiscardUnsaved set gives "Name=Run;DiscardUnsaved=True". An unset
            // Name gives "Name=;DiscardUnsaved=False".
            retStr += "Name=" + Name;
            retStr += ";DiscardUnsaved=" + DiscardUnsaved;

            return retStr;
        }

        [Browsable( false )]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                var retList = new List<List<string>>();
                var exList = new List<string>();
                
                // A single ARSL example shows both keys together.
                exList.Add( "Name = <mode>;DiscardUnsaved = <boolean>" );
                retList.Add( exList );

                return retList;
            }
        }

        [Browsable( false )]
        public static List<List<string>> CSharpFormatExamples
        {
            get
            {
                var retList = new List<List<string>>();
                var exList = new List<string>();
                
                // The first line declares the object, and the next two lines are the property
                // assignments that match the ARSL keys.
                exList.Add( "SelectStoreModeOptions obj" );
                exList.Add( "obj.Name = \"<mode>\"" );
                exList.Add( "obj.DiscardUnsaved = <boolean>" );
                retList.Add( exList );

                return retList;
            }
        }
    }
}
