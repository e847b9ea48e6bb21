using System;
using RalroTra;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Step that accumulated results and the displays them as a table
    /// </summary>
    public class AccumulateResultTableStep : TestStep
    {
        /// <summary>
        /// The maximum number of columns in a record is 128
        /// </summary>
        private const int MAX_COLS = 128;
        private static string sActualDescriptor = "";
        public string ActualDescriptor;

        private static string sColumnDelimiter = "";

        /// <summary>
        /// The column delimiter should be a comma
        /// </summary>
        public string ColumnDelimiter = ",";
        public OpType Operation = OpType.INITIALIZE_HEADER;
        public string Value;

        private static string sResults;

        /// <summary>
        /// This class creates an empty constructor for use internally by serializer
        /// </summary>
        public AccumulateResultTableStep()
            : base()
        {
        }

        public enum OpType
        {
            /// <summary>
            /// Should only be used once per batch of reports
            /// </summary>
            INITIALIZE_HEADER,
            /// <summary>
            /// Used to add an additional row of data
            /// </summary>
            ADD_ROW,
            /// <summary>
            /// Finalize the report to screen
            /// </summary>
            REPORT
        }

        public override bool ImplementPerformStep()
        {
            bool retVal = false;
            try
            {
                //Get the Description
                string param1 = "";
                string param2 = "";
                string param3 = "";
                this.TranslateParam(this.ActualDescriptor, ref param1);
                this.TranslateParam(this.Value, ref param2);
                this.TranslateParam(this.ColumnDelimiter, ref param3);

                if (param3.Length != 1)
                {
                    throw new System.Exception("Invalid Delimiter: " + param3);
                }

                switch (this.Operation)
                {
                    case OpType.INITIALIZE_HEADER:
                        {
                            //Now remember the value wherever you want for the future
                            sActualDescriptor = param1;
                            sColumnDelimiter = param3;
                            sResults = param2 + "\n";
                            break;
                        }
                    case OpType.ADD_ROW:
                        {
                            sResults = sResults + param2 + "\n";
                            break;
                        }
                    case OpType.REPORT:
                        {
                            //We need to convert from computer table format to a nicely formatted spacing
                            ComplianceStep comp = new ComplianceStep();
                            comp.ActualDescriptor = sActualDescriptor;
                            comp.code = true;
                            string output = "";
                            //The maximum size for each column
                            int[] sizes = new int[MAX_COLS];

                            char[] cols = { param3[0] };
                            char[] rows = { '\n' };

                            //look at all the results we calculated, and find out the 
                            //maximum size of output for each column
                            foreach (string l in sResults.Split(rows))
                            {
                                string[] vals = l.Split(cols);

                                //look at every token, and adjust size appropriately
                                for (int iCur = 0; iCur < vals.Length; iCur++)
                                {
                                    if (vals[iCur].Length > sizes[iCur])
                                    {
                                        sizes[iCur] = vals[iCur].Length;
                                    }
                                }
                            }

                            //now go through the results again, but print results nicely
                            //pad with 2 extra columns (lets data read better without searching)
                            foreach (string l in sResults.Split(rows))
                            {
                                string[] vals = l.Split(cols);

                                //Print out results with that maximum size for the column
                                for (int iCur = 0; iCur < vals.Length; iCur++)
                                {
                                    output += vals[iCur].PadRight(sizes[iCur] + 2);
                                }

                                output += "\n";
                            }

                            comp.ActualText = output;

                            //Just fire a report message, since we already have our "actual" value
                            this.FireNewResult(this, new ReportResultArgs(this.mTest, comp, true));
                            break;
                        }
                    default:
                        {
                            throw new System.Exception("Action type not supported: " + this.ActualDescriptor);
                        }
                }
                retVal = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error (AccumulateResultTableStep): ");
            }
            return retVal;
        }
    }
}
