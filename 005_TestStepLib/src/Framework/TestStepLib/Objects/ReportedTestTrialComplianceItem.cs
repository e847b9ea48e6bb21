/*
 * Carries one compliance step's result into a serialized report. The step-based constructor copies
 * the pass flag and the margin, as both text and number, and SetTestDescriptor fills the
 * descriptor tags from the step. MarginAsPercentString turns the margin text into a display
 * percentage, and MarginStatus grades it PASS, WARN or FAIL against the levels held in Settings.
 */
using System;
using System.Xml.Serialization;
using RalroTra;
using TestStepLib;
using TestStepLib.Steps;


namespace TestStepLib
{   	
	[Serializable()]
	public class ReportedTestTrialComplianceItem : ReportedTestTrialItem
	{  
		public enum eMarginStatus{PASS,WARN,FAIL};

		bool mPassed;


		private string mMargin = null;
		public double DoubleMargin = double.MaxValue;
		
		public string Margin 
		{
			get {return mMargin;}
			set {mMargin = value;}
		}

		public string MarginAsPercentString
		{
			get
			{
				// A null or empty margin throws; text that double.Parse rejects, such as "N/A", is
				// kept as written and becomes "N/A%".
				if(String.IsNullOrEmpty(mMargin))
				{
					throw new Exception("All tests must be marginable");
				}
				string value = mMargin;
				try
				{
					value = Utils.FormatMargin(double.Parse(mMargin));
				}
				catch(FormatException){}//if not a number then leave margine just as the string that it is

				return value + "%";

			}
		}

		public eMarginStatus MarginStatus
		{
			get
			{
				double warn = (double)Settings.GetInstance().MarginWarningLevel;
				double critical = (double)Settings.GetInstance().MarginCriticalLevel;
				bool highlighting = Settings.GetInstance().MarginHighlightingEnabled;
            
				// With highlighting switched off in Settings, every item reports PASS whatever its
				// margin.
				if(highlighting)
				{
					return mGetMarginStatus(mMargin,warn,critical);
				}
				else
				{
					return eMarginStatus.PASS;
				}
			}
		}


		public ReportedTestTrialComplianceItem(ComplianceStep cstep):base(cstep)
		{
			mPassed = cstep.Passed;
			Margin = cstep.Margin;
			DoubleMargin = cstep.DoubleMargin;

		}

		public ReportedTestTrialComplianceItem(){}//must keep for serializer


		public bool Passed
		{
			get {return mPassed;}         
			set
			{
				Utils.AssertSerializingReport();
				mPassed=value;
			}
		}


		private eMarginStatus mGetMarginStatus(string MarginStr,double WarnPercent,double CriticalPercent)
		{			
			if(MarginStr=="" ||MarginStr==null)
				return eMarginStatus.PASS;
			double margin;
			if(!double.TryParse(MarginStr, out margin))
				return eMarginStatus.PASS;

			// NaN, infinite values and ±double.MaxValue all grade as PASS, as do the empty and
			// unparsable strings handled above.
			if(double.IsNaN(margin) || Math.Abs(margin) >= double.MaxValue)
				return eMarginStatus.PASS;

			// Example with warn 10 and critical 5: a margin of 12 is PASS, 7.5 falls to WARN and 3
			// is FAIL; a margin exactly on a bound belongs to the better band.
			if(margin>=WarnPercent)
				return eMarginStatus.PASS;

			if(margin>=CriticalPercent)
				return eMarginStatus.WARN;

			return eMarginStatus.FAIL;
		}

		public virtual void SetTestDescriptor(Evaluator e, ComplianceStep cs)
		{
			string longDesc;
			string shortDesc;

				
			// An explicit TestDescriptor serves as both the long and the short text; otherwise
			// PassLimits builds them, and with no limits both fall back to "Refer to
			// Specification".
			if(cs.TestDescriptor==null || cs.TestDescriptor=="")
			{
                if (cs.PassLimits != null)
                {
                    longDesc = cs.PassLimits.GetTestDescriptor(e, cs);
                    shortDesc = cs.PassLimits.GetShortTestDescriptor(e, cs); ;

                }
                else //must be a special limit or something with no default case.
                {
                    longDesc = "Refer to Specification";
                    shortDesc = "Refer to Specification";
                }
                }

			else
			{
				longDesc = cs.TestDescriptor;
				 shortDesc = cs.TestDescriptor;
			}

			DescriptorTag = longDesc;
			ShortDescriptorTag = shortDesc;
		}


		
	}//end ReportedTestTrialComplianceItem class



}
