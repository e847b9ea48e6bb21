/*
 * Holds a set of tests keyed by header ID, loaded from an XML file, and passes their result, image
 * and state events outward through its own events. The file-name constructor reads a temporary
 * TestList and copies its tests into the hashtable through the Tests setter. It then subscribes to
 * each test's NewResult and StateChanged events and gives each test the evaluator.
 * SetComplianceReport only hooks tests already in the table, so it must run after loading for
 * existing-result lookups to work.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using RalroTra;
using TestStepLib.Steps;
using TestStepLib.Objects;

namespace TestStepLib
{

    /// <summary>
    /// This class represents all tests. It implements the ITestNameProvider
    /// interface and forwards the events raised by its tests
    /// </summary>
    public class TestList : ITestNameProvider
    {
        //this variable is no in test.cs because we don't plan on
        //version the file format every for the test
        [XmlArray("Tests")]
        public Test[] Tests
        {
            get
            {

                // A new array is built from the hashtable values on each call, so its order
                // follows the hashtable rather than the file, and adding or removing array entries
                // leaves the list unchanged.
                ArrayList list = new ArrayList();
                foreach (Test t in mTestHashTable.Values)
                {
                    list.Add(t);
                }
                return (Test[])list.ToArray(typeof(Test));

            }
            set
            {
                // The setter replaces the whole table. For IDs 1, 2, 1 it throws on the third
                // test, leaving the new table holding only tests 1 and 2.
                mTestHashTable = new Hashtable();
                foreach (Test t in value)
                {
                    //check for duplicate entries
                    if (mTestHashTable.ContainsKey(t.Header.ID))
                    {
                        throw new Exception("Duplicate ID for test ID #" + t.Header.ID + ", Test Name: " + t.Header.Name + ", Duplicate Test Name: " + ((Test)mTestHashTable[t.Header.ID]).Header.Name);
                    }
                    mTestHashTable[t.Header.ID] = t;
                }
            }
        }
        private ComplianceReporter mComplianceReporter;

        public Test GetTest(int id)
        {
            Test retval = null;
            // An unknown ID returns null instead of throwing.
            if (mTestHashTable.ContainsKey(id))
            {
                retval = (Test)mTestHashTable[id];
            }
            return retval;
        }



        //hash table used internally for easy id look up;
        private System.Collections.Hashtable mTestHashTable;

        #region Interface IReportForwarder Implementation
        public event TestStepLib.Steps.TestStep.ReportImageHandler ReportNewImage;
        public event TestStepLib.Steps.TestStep.ReportResultHandler NewResult;
        public event Test.StateHandler TestStateChanged;

        /// <summary>
        /// Answers a test's NeedExistingResult request by placing the reporter's recorded result
        /// for that test's ID into e.Result; with no reporter set, or a sender that is not a Test,
        /// e.Result is left as it was.
        /// </summary>
        private void mGetExistingResult(object sender, TestStep.GetExistingResultEventArgs e)
        {
            Test t = sender as Test;

            //check for existing result
            if (mComplianceReporter != null && t != null)
            {
                ReportedTest rt = mComplianceReporter.GetReportedTest(t.Header.ID, true);
                e.Result = rt;
            }

        }

        public void ForwardTestStateChanged(object sender, Test.TestStateEventArgs e)
        {
            if (TestStateChanged != null) TestStateChanged(sender, e);
        }



        // called from the scripting, indirectly
        public void FireNewResult(Test t, ComplianceStep cs, bool Result)
        {
            // The test is both the sender and part of the arguments, together with the compliance
            // step and its pass flag.
            if (NewResult != null) NewResult(t, new TestStep.ReportResultArgs(t, cs, Result));
        }

        //passes the report image event down from the perform step to the top level
        public void ForwardReportImage(object sender, TestStep.ReportImageArgs e)
        {
            
            if (ReportNewImage != null) ReportNewImage(sender, e);
        }
        #endregion



        public void SetTestName(int testID,string name)
        {
            // The ID must be present; an unknown ID gives null here and the next line throws.
            Test test = (Test)mTestHashTable[testID];
            test.Header.Name = name;
        }


        public void SetComplianceReport(ComplianceReporter cr)
        {
            mComplianceReporter = cr;
            // add this handler more than once does nothing
            TestStep.GetExistingResultHandler handler = new TestStep.GetExistingResultHandler(mGetExistingResult);
            

            //assign the get existing result handler for all tests
            //now that we have our compliance report assigned
            if(mTestHashTable !=null)
            {
                // Tests added later through the Tests setter get no handler until this method is
                // called again.
                foreach(Test t in mTestHashTable.Values)
                {
                    t.NeedExistingResult += handler;
                }
            }
        }




        public TestList(string Filename, Evaluator e)
        {
            TestList unserialized = (TestList)Utils.GetObjectFromFile(typeof(TestList), Settings.GetInstance().ConfigDir, Filename,CustomTypes.TypeArray);
            // When the read returns null, the list keeps a null table and no events are wired.
            if (unserialized != null)
            {
                TestStep.ReportResultHandler handler = new TestStep.ReportResultHandler(this.New_Result);
                Test.StateHandler testStateHandler = new Test.StateHandler(this.ForwardTestStateChanged);
                // Going through the setter applies the duplicate-ID check, so a file with repeated
                // IDs makes this constructor throw.
                Tests = unserialized.Tests;
                if(mTestHashTable!=null)
                {
                    foreach(Test atest in mTestHashTable.Values)
                    {
                        atest.NewResult += handler;
                        atest.StateChanged +=testStateHandler;
                        atest.Evaluator = e;
                    }
                }
            }
        }
        //passes the new result event down from the perform step to the top level
        private void New_Result(object sender, TestStep.ReportResultArgs e)
        {
            
            if (NewResult != null) NewResult(sender, e);
        }



        public TestList()
        {
        }






        public static void WriteExampleFile(string Filename)
        {
            // Builds a sample test whose steps are a conditional step containing the ":AUT"
            // command, followed by the ":DIG:IT" command, and serializes it to Filename.
            ConditionalStep c = new ConditionalStep();
            c.Condition = "bob = sue";
            c.DefaultVar = "hi there";
            // do a little manual construction to get a reference
            // to the base tests conditions
            c.Steps = new ArrayList();



            CommandStep t1 = new CommandStep();
            t1.StepDescriptor = ":AUT";
            c.Steps.Add(t1);

            CommandStep t2 = new CommandStep();
            t2.StepDescriptor = ":DIG:IT";

            Test one = new Test();
            one.Steps = new ArrayList();

            one.Steps.Add(c);
            one.Steps.Add(t2);

            Test[] tmp = new Test[1] { one };
            TestList list = new TestList();
            list.Tests = tmp;
            SendObjectToFile(list, typeof(TestList), Filename);
        }

        public static void SendObjectToFile(object obj, Type type, string filename)
        {
            // Errors are only printed to the console; nothing is returned or rethrown, so callers
            // cannot tell whether the write succeeded.
            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                StreamWriter writer = new StreamWriter(filename);
                serializer.Serialize(writer, obj);
                writer.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Invalid configs in {0} \n{1}", filename, e);
            }
        }
        
        #region ITestNameProvider Members

        public string GetUnits(int testID)
        {

            Test myTest = GetTest(testID);
            // Units come from the test's last compliance step, and the ID must exist, because
            // GetTest returns null for unknown IDs.
            ComplianceStep cs = myTest.GetLastComplianceStep();
            string retval = cs.Units;
            return retval;
        }

        public string TestIdToName(int testtId)
        {
            Test t = GetTest(testtId);
            // An unknown ID maps to an empty string rather than null.
            if (t == null) return string.Empty;
            return t.Header.Name;
        }

        #endregion
    };

}
