/*
 * Test step that turns measurement statistics on, queries the whole results text once and copies
 * selected fields into evaluator variables. For each configured Variable it locates the search
 * string in the results and takes the comma-separated values after it, up to the next newline. It
 * assigns those values in order to names built from the base variable and the assignment list. A
 * missing measurement throws; that failure, like any other, is logged and returns false.
 */
using System;
using System.Collections;
using RalroTra;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for GetMeasStatsStep.
	/// </summary>
	public class GetMeasStatsStep : TestStep
	{
        public class Variable
        {
            public string BaseVariable;
            public string SearchMeasString;
            /// <summary>
            /// The default names six fields in the order they are assigned; an empty entry skips
            /// that position.
            /// </summary>
            public string AssignmentString = "current,min,max,mean,std,count";
        }

        [XmlArray("Variables"), XmlArrayItem("Variable", typeof(Variable))]
        public ArrayList Variables=new ArrayList();
        public  string Timeout;

        public override bool ImplementPerformStep()
        {
            bool retVal = false;

            try
            {
                Sicl conn = IOManager.I.GetConnection();

                double d = 0;

                if ((Timeout!=null) && (Timeout!=""))
                    d = System.Double.Parse(Eval.SubstituteVars(Timeout));

                // A zero or absent timeout leaves the connection's timeout unchanged, and the cast
                // truncates any fraction.
                if (d != 0)
                    conn.Timeout = (long)d;

                conn.Output(":MEAS:STATISTICS ON");

                string strResults = conn.Query(":MEAS:Results?");

                AppDebug.Trace("Meas Results: " + strResults);

                foreach(Variable v in Variables)
                {
                    string searchString = Eval.SubstituteVars(v.SearchMeasString);
                    string baseVariable = Eval.SubstituteVars(v.BaseVariable);
                    string assignmentString = Eval.SubstituteVars(v.AssignmentString);

                    int nameBeg = strResults.IndexOf(searchString);
                    int measEnd = -1;

                    if (nameBeg != -1)
                        measEnd = strResults.IndexOf(",",nameBeg);

                    if ((nameBeg == -1) || (measEnd == -1))
                        throw new Exception("Cannot retrieve measurement statistics for " + searchString);

                    // The newline ends this measurement's line; without one the values run to the
                    // end of the text.
                    int measBeg = strResults.IndexOf("\n",nameBeg);
                    string measVals = "";

                    if (measBeg == -1)
                    {
                        measVals = strResults.Substring(measEnd + 1);
                    }
                    else
                    {
                        // Example: for results "X,1,2,3\nY,..." and search "X", measEnd is the
                        // comma after X and measBeg the newline, giving "1,2,3".
                        measVals = strResults.Substring(measEnd + 1,measBeg - measEnd - 1);
                    }

                    char[] sep = new char[]{','};
                    string[] measValArray = measVals.Split(sep);
                    string[] assignArray = assignmentString.Split(sep);

                    for (int i=0;i<assignArray.Length;i++)
                    {
                        if ((assignArray[i] != null) && (assignArray[i] != ""))
                            Eval.SetVar(baseVariable + "_" + assignArray[i],measValArray[i]);
                    }
                }
                
                retVal = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e,"Error (GetMeasStats) Sending Command to Scope.");
            }

            return retVal;
        }
    }
}
