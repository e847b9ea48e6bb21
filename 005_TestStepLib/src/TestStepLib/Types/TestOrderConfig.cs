using System.Collections.Generic;
using System.Collections;

namespace TestStepLib
{
    /// <summary>
    /// Represents a group of tests that can be run in any order, provided none or more of a group

    /// of compliance strings (strings indicating measurement tests) are true.  This component is 

    /// represented in the test order configuration XML file, and deserialized into a multi-dimensional

    /// structure that can be searched by the TestOrderConfig.
    /// </summary>
    public class TestOrderSuggestionGroup
    {
        /// <summary>
        /// A list of strings representing permutations on compliance conditions.  Kept as a serializable
        /// container for easy deserialization.
        /// </summary>
        [System.Xml.Serialization.XmlArray("CompliancePermutations")]
        [System.Xml.Serialization.XmlArrayItem("PermuteOneOfN", typeof(string))]
        public List<string> CompliancePermutations;

        /// <summary>
        /// The PermuteType represents how the entire above list of prerequisite permutations is evaluated.  
        /// Default is PERMUTE_AFTER_RUN_GROUP.
        /// PERMUTE_AFTER_RUN_GROUP - the order is evaluated after each set of tests identified in the
        /// logical expression has been run.
        /// PERMUTE_TEST_THEN_CONTINUE - the order is evaluated after each test in the serialized list.
        /// </summary>
        public PermuteType PermuteAction;

        /// <summary>
        /// A list of all the tests (listed as ids, can be converted to test names) that are in the 
        /// boolean logic list above.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Tests")]
        [System.Xml.Serialization.XmlArrayItem("TestID", typeof(int))]
        public ArrayList Tests;
    }
}
