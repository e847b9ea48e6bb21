/*
 * Carries the options for a results request: which test ids to report, a cap on trials per test,
 * and whether CSV and XML data are included. Parse starts from a fresh instance and hands the
 * definition string to RemoteAteUtilities.ParseAndSetProperties, so the field defaults below
 * remain for anything that call leaves unset. ToString writes the options back as
 * semicolon-separated key=value pairs. Two static properties return sample usages, one in ARSL
 * form and one in C# form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that contains options for
    /// calling <see cref="IRemoteAte.RequestResults(ResultOptions)" />.
    /// <para />
    /// Updated (V3.22): Use an instance of the .NET IRemoteAte interface
    /// instead of calling ARSL commands.
    /// </summary>
    [Serializable]
    public class ResultOptions
    {
        /// <summary>
        /// Defaults to an empty array, for which ToString writes "TestIds=" with nothing after it.
        /// Keep the value non-null, because ToString loops over it.
        /// </summary>
        private int[] mTestIds = new int[0];
        public int[] TestIds
        {
            get { return mTestIds; }
            set { mTestIds = value; }
        }

        /// <summary>
        /// The default is the largest int value, 2147483647, and ToString writes that number when
        /// the property is left unset.
        /// </summary>
        private int mMaxTrialPerTest = Int32.MaxValue;
        public int MaxTrialsPerTest
        {
            get { return mMaxTrialPerTest; }
            set { mMaxTrialPerTest = value; }
        }

        private bool mIncludeCsvData = false;
        public bool IncludeCsvData
        {
            get { return mIncludeCsvData; }
            set { mIncludeCsvData = value; }
        }

        private bool mIncludeXmlData = false;
        public bool IncludeXmlData
        {
            get { return mIncludeXmlData; }
            set { mIncludeXmlData = value; }
        }
        
        [Browsable( false )]
        public static ResultOptions Parse(string definition)
        {
            // A new instance is created on each call, so options never carry over between parses.
            var ro = new ResultOptions();
            RemoteAteUtilities.ParseAndSetProperties( definition, ro );
            return ro;
        }

        public override string ToString()
        {
            var retStr = string.Empty;

            retStr = "TestIds=";
            // For ids {3,7} the loop builds "TestIds=3,7,", and the TrimEnd below removes the
            // trailing comma to give "TestIds=3,7".
            foreach ( int id in mTestIds )
            {
                retStr += id + ",";
            }
            retStr = retStr.TrimEnd( ',' );

            // With defaults and ids {3,7}, the result is
            // "TestIds=3,7;MaxTrialsPerTest=2147483647;IncludeCsvData=False;IncludeXmlData=False".
            retStr += ";MaxTrialsPerTest=" + MaxTrialsPerTest;
            retStr += ";IncludeCsvData=" + IncludeCsvData;
            retStr += ";IncludeXmlData=" + IncludeXmlData;

            return retStr;
        }

        [Browsable( false )]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                // Each ARSL example is a one-line inner list, so the outer list holds four
                // separate examples.
                var retList = new List<List<string>>();
                var exList = new List<string>();

                exList.Add( "TestIds = <id>" );
                retList.Add( exList );
                exList = new List<string>();
                exList.Add( "TestIds = <id>;MaxTrialsPerTest = 2" );
                retList.Add( exList );
                exList = new List<string>();
                exList.Add( "TestIds = <id1,id2>;IncludeCsvData = <boolean>" );
                retList.Add( exList );
                exList = new List<string>();
                exList.Add( "TestIds = <id1,id2,id3>;IncludeXmlData = <boolean>" );
                retList.Add( exList );

                return retList;
            }
        }

        [Browsable( false )]
        public static List<List<string>> CSharpFormatExamples
        {
            get
            {
                // The C# form is a single inner list whose entries are successive lines of one
                // example.
                var retList = new List<List<string>>();
                var exList = new List<string>();

                exList.Add( "ResultOptions obj" );
                exList.Add( "obj.TestIds = new int[]{<id>}" );
                exList.Add( "obj.TestIds = new int[]{<id1,id2, etc.>}" );
                exList.Add( "obj.MaxTrialsPerTest = 2" );
                exList.Add( "obj.IncludeCsvData = <boolean>" );
                exList.Add( "obj.IncludeXmlData = <boolean>" );
                retList.Add( exList );

                return retList;
            }
        }
    }
}
