/*
 * Holds one named option read from XML attributes. Its default, debug-default and visibility flags
 * are strings that go through an attached Evaluator, where any nonzero result means true, or are
 * parsed as plain booleans when no evaluator is set. SetEvaluator must be called before reading
 * these flags if their strings are expressions rather than "true" or "false".
 */
using System.Xml.Serialization;

namespace TestStepLib
{
	public class Choice
	{
		// default constructor
		public Choice() {}

		public Choice(string name, string value)
		{
			Name = name;
			Value = value;
		}

		[XmlAttribute("name")]
		public string Name = "None";
		[XmlAttribute("value")]
		public string Value = "";
        Evaluator mEvaluator;

        [XmlAttribute("default")]
        public string sDefault = "false";
        public bool Default
        {
            get
            {
                if (mEvaluator != null)
                    return mEvaluator.Evaluate(sDefault) != 0.0;
                else
                    return bool.Parse(sDefault);
            }
        }

        [XmlAttribute("debug_default")]
        public string sDebugDefault = "false";
        public bool DebugDefault
        {
            get
            {
                if (mEvaluator != null)
                    return mEvaluator.Evaluate(sDebugDefault) != 0.0;
                else
                    return bool.Parse(sDebugDefault);
            }
        }

        [XmlAttribute("AlwaysAvailable")]
        public bool AlwaysAvailable = false;
        bool mShowHardCoded = false;

        private bool mShow = true;
        [XmlAttribute("show")]
        public string sShow = "true";
        public bool Show
        {
            get
            {
                // AlwaysAvailable overrides everything, including a value assigned through the
                // setter.
                if (AlwaysAvailable)
                    return true;

                if (mShowHardCoded)
                    return mShow;
                else if (mEvaluator != null)
                    return mEvaluator.Evaluate(sShow) != 0.0;
                else
                    return bool.Parse(sShow);
            }
            set
            {
                // Once a value is assigned, it replaces sShow for good, and nothing in this class
                // clears the flag.
                mShowHardCoded = true;
                if (mShow != value)
                    mShow = value;
            }
        }

        [XmlAttribute("available")]
        public string Available;

        public override string ToString()
        {
            return Name;
        }

        public void SetEvaluator(Evaluator e)
        {
            mEvaluator = e;
        }

        public Choice CloneForConfigInfo()
        {
            // The evaluator is not copied, so the clone reads sDefault and sDebugDefault with
            // bool.Parse until SetEvaluator is called on it.
            Choice clone = new Choice(Name, Value);
            clone.AlwaysAvailable = AlwaysAvailable;
            clone.Available = Available;
            clone.sDefault = sDefault;
            clone.sDebugDefault = sDebugDefault;
            // Evaluates Show on the original now and pins the result in the clone, so the clone's
            // visibility no longer follows sShow.
            clone.Show = Show;
            return clone;
        }
    }

}
