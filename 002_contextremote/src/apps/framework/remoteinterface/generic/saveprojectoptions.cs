using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that contains options for
    /// calling <see cref="IRemoteAte.SaveProject" />.
    /// <para />
    /// Updated (V3.22): Use the properties of an object of
    /// this class with an instance of the .NET IRemoteAte
    /// interface instead of calling ARSL commands.
    /// </summary>
    [Serializable]
    public class SaveProjectOptions
    {
        private string mName = string.Empty;
        public string Name
        {
            get { return mName; }
            set
            {
                //if the name comes in with the proper extension on it, remove it as SaveProject
                //requires that there is no extension on the name.
                if ( value.EndsWith( ".proj" ) )
                {
                    value = value.Substring( 0, value.Length - 5 );
                }
                mName = value;
            }
        }

        private string mBaseDirectory = string.Empty;
        public string BaseDirectory
        {
            get { return mBaseDirectory; }
            set { mBaseDirectory = value; }
        }

        /// <summary>
        /// Return the full path to the project directory.
        /// </summary>
        public string FullPath
        {
            get
            {
                var baseDirectory = string.IsNullOrEmpty( mBaseDirectory ) ? @"(ProjectPath)" : mBaseDirectory;
                var retDir = Path.Combine( baseDirectory, mName );
                retDir = Path.Combine( retDir, mName + ".proj" );
                return retDir;
            }
        }

        private bool mOverwriteExisting;
        public bool OverwriteExisting
        {
            get { return mOverwriteExisting; }
            set { mOverwriteExisting = value; }
        }

        [Browsable( false )]
        public static SaveProjectOptions Parse(string definition)
        {
            var so = new SaveProjectOptions();
            RemoteAteUtilities.ParseAndSetProperties( definition, so );
            return so;
        }

        public override string ToString()
        {
            var retStr = string.Empty;

            retStr += "Name=" + Name;
            retStr += ";BaseDirectory=" + BaseDirectory;
            retStr += ";OverwriteExisting=" + OverwriteExisting;

            return retStr;
        }

        [Browsable( false )]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                var retList = new List<List<string>>();
                var exList = new List<string>();

                exList.Add( "Name = <project name>;BaseDirectory = <base dir>" );
                retList.Add( exList );
                exList = new List<string>();
                exList.Add( "Name = <project name>;OverwriteExisting = <boolean>" );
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

                exList.Add( "SaveProjectOptions obj" );
                exList.Add( "obj.Name = \"<project name>\"" );
                exList.Add( "obj.BaseDirectory = <base dir>" );
                retList.Add( exList );
                exList = new List<string>();
                exList.Add( "SaveProjectOptions obj" );
                exList.Add( "obj.Name = \"<project name>\"" );
                exList.Add( "obj.OverwriteExisting = <boolean>" );
                retList.Add( exList );

                return retList;
            }
        }
    }
}
