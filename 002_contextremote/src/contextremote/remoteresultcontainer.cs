/*
 * Holds the output of a results request: an array of measurement results plus CSV and XML text.
 * The public fields are assigned directly and read through the properties. ToString joins the
 * results and both texts with newlines.
 */
using System;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that represents a container that holds
    /// the output of the RequestResult() call
    /// </summary>
    [Serializable]
    public class ResultContainer
    {
        [Obsolete( "Now use ExtremeResults property." )]
        public MeasurementResult[] WorstResults
        {
            get { return mWorstResults; }
        }

        /// <summary>
        /// This property and the obsolete WorstResults both return the same field.
        /// </summary>
        public MeasurementResult[] ExtremeResults
        {
            get { return mWorstResults; }
        }

        public string XmlResults
        {
            get { return mXmlResults; }
        }

        public string CsvResults
        {
            get { return mCsvResults; }
        }

        public override string ToString()
        {
            var retStr = string.Empty;

            // mWorstResults starts null, so it must be assigned before ToString runs. With two
            // results, the output is "r1\nr2\n\n" followed by the CSV text, a newline, and the XML
            // text.
            foreach ( var result in ExtremeResults )
            {
                retStr += result + "\n";
            }
            return retStr + "\n" + CsvResults + "\n" + XmlResults;
        }

        [Browsable( false )]
        public MeasurementResult[] mWorstResults = null;

        [Browsable( false )]
        public string mXmlResults = string.Empty;

        [Browsable( false )]
        public string mCsvResults = string.Empty;
    }
}
