/*
 * Holds the summary of one test for a report. Name, description, reference and extra data are read
 * from the attached Test, while the two descriptors and a persisted ID are stored in fields. The
 * Test field is marked NonSerialized, so without a SetTest call the Test-based getters return
 * null. Every setter first calls Utils.AssertSerializingReport.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using RalroTra; //Utils 

namespace TestStepLib
{
	#region test info persistance class
	[Serializable]
	public class CTestSummaryInfo
	{
		[NonSerialized] private Test mTest;
		private string mShortTestDescriptor;
		private string mTestDescriptor;
		/// <summary>
		/// Once SetTest has run, TestID reads the live Test's ID instead of mPersistedTestID.
		/// </summary>
		private bool mTestSet = false;
		private int mPersistedTestID;

		public void SetTest(Test test)
		{
			mTest = test;
			mTestSet = true;
		}

		public void SetDescriptors(string testDescriptor, string shortTestDescriptor)
		{
			mTestDescriptor = testDescriptor;
			mShortTestDescriptor = shortTestDescriptor;
		}

		[System.Runtime.Serialization.OnSerializing]
		internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
		{
		}

		#region properties
		
		public string ShortTestDescriptor
		{
			get 
			{
				if (mShortTestDescriptor == null)
				{
					return null;
				}
				return mShortTestDescriptor;
			}

			set 
			{ 
				Utils.AssertSerializingReport();
				mShortTestDescriptor = value; 
			}
		}

		public string TestDescription
		{
			get 
			{ 
				if (mTest == null) 
					return null;
				else
					return mTest.Header.Description; 
			}

			// The incoming value is dropped, because the description is read only from the
			// attached Test.
			set 
			{ 
				Utils.AssertSerializingReport();
			}
		}

		public string TestReference
		{
			get 
			{
				if (mTest == null)
					return null;
				else
					return mTest.Header.Reference; 
			}
			set 
			{
				Utils.AssertSerializingReport();
			}
		}

		public string TestDescriptor
		{
			get 
			{ 
				if (mTestDescriptor == null)
				{
					return null;
				}
				return mTestDescriptor; 
			}
			set 
			{ 
				Utils.AssertSerializingReport();
				mTestDescriptor = value; 
			}
		}
		
		public string TestName
		{
			get 
			{ 
				if (mTest == null)
				{
					return null;
				}
				return mTest.Header.Name; 
			}
			set 
			{
				Utils.AssertSerializingReport();
			}
		}
		
		public int TestID
		{
			// Example: a summary given TestID 7 and never passed to SetTest returns 7 from
			// mPersistedTestID.
			get { if (mTestSet) return mTest.Header.ID; else return mPersistedTestID; }
			set 
            { 
                Utils.AssertSerializingReport();
                mPersistedTestID = value; 
            }
		}

		public List<Test.ExtraTestDataItem> ExtraData
		{
			get	{ return mTest == null ? null : mTest.Header.ExtraData; }
			set
            {
                Utils.AssertSerializingReport();
			}
		}
		#endregion
	}
	#endregion 
}
