using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace TestStepLib
{
	/// <summary>
	/// This class is an artifact of the dynamic editing paradigm created for ATE.
	/// Dynamic editing works for calibration set because the "units" are a distinct
	/// list of calibration steps, and each edit benefits from having a cache of
	/// the serialized original list to speed up deserialization.  ATE on the other
	/// hand doesn't get edited dynamically as the unit is stored,
	/// and the only time that a test is ever read is at initial load, so this has
	/// never been needed until the time to support TestStep driven verification.
	/// 
	/// In the case of calibration sets, serializing a particular Test.  Since there
	/// is no "Cal Id" serialized with a particular TestStep, we must identify particular
	/// steps by Test Tag, which is a bit convoluted, but it says to GetTest(Tag,File).
	/// </summary>
	public class XmlTestCache
	{
        static XmlTestCache msTheTestCache;
        System.Collections.Hashtable mXmlFileCache = new System.Collections.Hashtable();
		
        //------------------------------------------------------
        public XmlTestCache()
		{
		}

        //------------------------------------------------------
        public void ClearCache()
        {
            mXmlFileCache.Clear();
        }

        //------------------------------------------------------
        public Test GetTest(string TestTag, string Filename)
        {
            Test retVal = null;

            TestList tl = null;

            // Test cache for the file
            if (mXmlFileCache[Filename] != null)
            {   
                tl = mXmlFileCache[Filename] as TestList;

            }
            else
            {   // Cache file.
                tl = (TestList)RalroTra.Utils.GetObjectFromFile(
                    typeof(TestList), 
                    Settings.GetInstance().ConfigDir, 
                    Filename,
                    CustomTypes.TypeArray
                    );

                mXmlFileCache[Filename] = tl;
            }

            foreach (Test t in tl.Tests)
            {
                if (t.Header.Tag == TestTag)
                {
                    retVal = t;
                    break;
                }
            }

            return retVal;
        }

        public static XmlTestCache Instance
        {
            get
            {
                if (msTheTestCache == null)
                {
                    msTheTestCache = new XmlTestCache();
                }

                return msTheTestCache;
            }
        }
	}
}
