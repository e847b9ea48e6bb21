/*
 * Carries two test-plan switches for a measurement run: whether the test plan run is enabled, and
 * whether completed permutations are skipped. Parse creates a fresh instance and hands the
 * definition string to RemoteAteUtilities.ParseAndSetProperties, so any switch that call does not
 * set stays false. ToString writes the switches as semicolon-separated key=value pairs using the
 * same keys as the ARSL example, and the C# example lists the equivalent property assignments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that contains the testplan options that may be set
    /// for a call to RunMeasurements
    /// <para />
    /// Updated (V3.24): Use properties with an instance of the .NET
    /// IRemoteAte interface instead of calling ARSL commands.
    /// </summary>
    [Serializable]
    public class TestPlanOptions
    {
        /// <summary>
        /// Both switches default to false, because bool fields start that way and no initializer
        /// changes them.
        /// </summary>
        private bool mTestPlanRunEnabled;
        private bool mSkipCompletedPermutations;

        public bool TestPlanRunEnabled
        {
            get { return mTestPlanRunEnabled; }
            set { mTestPlanRunEnabled = value; }
        }

        public bool SkipCompletedPermutations
        {
            get { return mSkipCompletedPermutations; }
            set { mSkipCompletedPermutations = value; }
        }

        [Browsable( false )]
        public static TestPlanOptions Parse(string definition)
        {
            TestPlanOptions testPlanOptions = new TestPlanOptions();

            // The parsed instance is returned even when the definition sets nothing, in which case
            // both switches are false.
            RemoteAteUtilities.ParseAndSetProperties( definition, testPlanOptions );

            return testPlanOptions;
        }

        public override string ToString()
        {
            string retStr = string.Empty;

            // With only the first switch set, this yields
            // "TestPlanRunEnabled=True;SkipCompletedPermutations=False".
            retStr += "TestPlanRunEnabled=" + TestPlanRunEnabled;
            retStr += ";SkipCompletedPermutations=" + SkipCompletedPermutations;

            return retStr;
        }

        [Browsable( false )]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                var retList = new List<List<string>>();
                var exList = new List<string>();
                
                // One example shows both keys together in the same key = value;key = value form
                // that ToString emits.
                exList.Add( "TestPlanRunEnabled = <boolean>;SkipCompletedPermutations = <boolean>" );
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
                
                // All the example lines form one inner list, so they read as a single C# example.
                exList.Add( "TestPlanOptions obj" );
                exList.Add( "obj.TestPlanRunEnabled = <boolean>" );
                exList.Add( "obj.SkipCompletedPermutations = <boolean>" );
                retList.Add( exList );

                return retList;
            }
        }
    }
}
