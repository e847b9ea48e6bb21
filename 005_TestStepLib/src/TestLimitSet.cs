using System.Xml.Serialization;

namespace TestStepLib.Objects
{
    public class TestLimitSet
    {
        /// <summary>
        /// Groups TestLimit values together into a group
        /// </summary>
        public TestLimitSet() { }

        /// <summary>Whether this limit set is valid</summary>
        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(Name)
                       && (TestLimits.Length > 0);
            }
        }

        /// <summary>Get the test limit for a particular test</summary>
        /// <param name="testID">The test ID to get limits for</param>
        /// <returns>The TestLimit for the test</returns>
        public TestLimit GetTestLimit(int testID)
        {
            foreach (TestLimit t in TestLimits)
            {
                if (t.TestIDs.Contains(testID))
                {
                    return t;
                }
            }
            return new TestLimit();
        }

        [XmlArray("TestLimits")]
        [XmlArrayItem("TestLimit")]
        public TestLimit[] TestLimits = new TestLimit[0];
        public string SharedReference = string.Empty;
        public string Name = string.Empty;
        public string AppName = string.Empty;
    }
}
