/*
 * Holds one test's id, name, description and reference as an immutable serializable record, and
 * renders it as a single comma-separated entry ending in a semicolon.
 */
using System;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class which represents a test in the test list
    /// </summary>
    [Serializable]
    public class TestInfo
    {
        private readonly int mID;
        private readonly string mDescription;
        private readonly string mName;
        private readonly string mReference;
        
        [Browsable( false )]
        public TestInfo( int id, string name, string description, string reference )
        {
            mID = id;
            mDescription = description;
            mReference = reference;
            mName = name;

            // Description strings with embedded newlines are disruptive to the ARSL response.
            if (!string.IsNullOrEmpty(mDescription))
            {
                // Only '\n' is replaced, so "Line one\nLine two" becomes "Line one Line two" while
                // any '\r' stays. Null or empty descriptions are stored as passed.
                mDescription = mDescription.Replace( '\n', ' ' );
            }
        }

        public string Description
        {
            get { return mDescription; }
        }

        public int ID
        {
            get { return mID; }
        }

        public string Name
        {
            get { return mName; }
        }

        public string Reference
        {
            get { return mReference; }
        }

        public override string ToString()
        {
            // For id 5, name "Rise", description "Edge" and reference "R1" this yields
            // "5,Rise,Edge,R1;". A null field contributes nothing between its commas.
            string retStr = ID +
                            "," + Name +
                            "," + Description +
                            "," + Reference +
                            ";";

            return retStr;
        }
    }
}
