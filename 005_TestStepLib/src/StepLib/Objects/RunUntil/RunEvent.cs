/*
 * Holds a run-until rule's named configuration parameters and decides its availability by asking
 * every entry in AvailabilityRules. ModelChanged is raised when a value changes through
 * SetConfigurationParameter, the ConfigurationParameters setter or ResetBase. Subclasses add
 * parameters with AddConfigurationParameter and can override Reset, ValidateConfiguration and
 * GetConfigurationParameterOptions to supply defaults, checks and choices. ToXml writes one
 * RunEventDefinition element with a Parameter child per parameter, and FromXml reads them back
 * through SetConfigurationParameter, so restored values pass the same validation and notify
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
    /// <summary>
    /// The base of every run-until rule (a repetition or an event): its name, its configuration
    /// parameters with their control, the rules that say when it is available, and its persistence.
    /// </summary>
    public abstract class RunEvent : IRunEvent, IRunEventParameterModel
    {
        /// <summary>
        /// Written as the outer element by ToXml; its name attribute is what NameFromXml reads
        /// back.
        /// </summary>
        public const string XML_ELEMENT_PARAMETER_DEF = "RunEventDefinition";
        private const string XML_ELEMENT_PARAMETER = "Parameter";
        private const string XML_ATTRIBUTE_NAME = "name";
        private const string XML_ATTRIBUTE_VALUE = "value";

        private readonly string mName;
        private RunConfigParameterSet mConfigurationParameters = new RunConfigParameterSet();
        private readonly AvailabilityRules mAvailability = new AvailabilityRules();
        private readonly List<string> mMutuallyExclusiveEvents = new List<string>();
        /// <summary>
        /// Filled lazily by the ConfigurationControl getter when a subclass has not assigned one.
        /// </summary>
        private RunEventConfiguration mConfigurationControl;

        protected RunEvent(string name)
        {
            mName = name;
        }

        public event EventHandler ModelChanged;

        public string Name
        {
            get { return mName; }
        }

        public string Description
        {
            get { return GetDescription(); }
        }

        public abstract bool ConditionMet { get; }

        public abstract string RemainingEffortDescription { get; }

        public virtual bool IsLastTrial
        {
            get { return false; }
        }

        /// <summary>The control that edits the rule's parameters; an empty one when it has none.</summary>
        public RunEventConfiguration ConfigurationControl
        {
            get
            {
                // A subclass that never sets the control gets a RunEventConfigurationEmpty bound
                // to this model, created once and reused on later reads.
                if (mConfigurationControl == null)
                {
                    mConfigurationControl = new RunEventConfigurationEmpty(this);
                }
                return mConfigurationControl;
            }
            protected set { mConfigurationControl = value; }
        }

        public RunConfigParameterSet ConfigurationParameters
        {
            get { return mConfigurationParameters; }
            set
            {
                // Replacing the whole set notifies listeners so their controls can reload; the new
                // set is stored as given, without validation.
                mConfigurationParameters = value;
                mOnModelChanged();
            }
        }

        public RunConfigParameterOptions[] AvailableConfigurations
        {
            get
            {
                // One entry per parameter, in the set's order; the base
                // GetConfigurationParameterOptions returns an empty list, so each Options array is
                // empty unless a subclass overrides it.
                List<RunConfigParameterOptions> result = new List<RunConfigParameterOptions>();
                foreach (RunConfigParameter parameter in mConfigurationParameters.Parameters)
                {
                    RunConfigParameterOptions options = new RunConfigParameterOptions();
                    options.Name = parameter.Name;
                    options.Options = GetConfigurationParameterOptions(parameter.Name).ToArray();
                    result.Add(options);
                }
                return result.ToArray();
            }
        }

        /// <summary>The parameters as "caption: value" lines.</summary>
        public string ConfigurationDescription
        {
            get
            {
                string description = string.Empty;
                foreach (RunConfigParameter parameter in mConfigurationParameters.Parameters)
                {
                    // The separator goes only before the second and later entries, e.g. two
                    // parameters give "Count: 5, Stop: True"; no parameters give an empty string.
                    description += (description.Length == 0 ? string.Empty : ", ") + parameter.Caption + ": " + parameter.Value;
                }
                return description;
            }
        }

        /// <summary>The rules that decide whether the rule may be chosen.</summary>
        public AvailabilityRules Availability
        {
            get { return mAvailability; }
        }

        /// <summary>The names of the events that can't be combined with this one.</summary>
        public List<string> MutuallyExclusiveEvents
        {
            get { return mMutuallyExclusiveEvents; }
        }

        public bool CheckForMutualCompatibility(RunEvent other)
        {
            // Symmetric check: the pair is incompatible if either side lists the other's name, so
            // only one of the two needs to declare the exclusion.
            return !mMutuallyExclusiveEvents.Contains(other.Name) && !other.MutuallyExclusiveEvents.Contains(Name);
        }

        public bool IsAvailable()
        {
            return mAvailability.IsAvailable();
        }

        public string MakeAvailabilityRequirementsMessage()
        {
            return mAvailability.MakeAvailabilityRequirementsMessage();
        }

        public void SetTestNameProvider(ITestNameProvider provider)
        {
            // Only rules already added to Availability get the provider; a rule added later needs
            // another call.
            foreach (RunEventAvailability rule in mAvailability.Rules)
            {
                rule.TestNameProvider = provider;
            }
        }

        public void SetSelectedTestIdListProvider(ISelectedTestIdsProvider provider)
        {
            foreach (RunEventAvailability rule in mAvailability.Rules)
            {
                rule.SelectedTestIdProvider = provider;
            }
        }

        protected void AddConfigurationParameter(string name, string caption, string description)
        {
            mConfigurationParameters.Add(name, caption, description);
        }

        public string GetConfigurationParameter(string name)
        {
            return mConfigurationParameters.GetValue(name);
        }

        /// <summary>Sets a parameter; a value that the rule refuses throws InvalidConfigActionException.</summary>
        public void SetConfigurationParameter(string name, string value)
        {
            // Unknown names are rejected before validation, so a ValidateConfiguration override
            // only ever sees known parameters.
            if (!mConfigurationParameters.Contains(name))
            {
                throw new InvalidConfigActionException("The run setting '" + Name + "' has no parameter '" + name + "'.");
            }
            if (!ValidateConfiguration(name, value))
            {
                throw new InvalidConfigActionException("'" + value + "' is not a valid value of '" + name + "' for '" + Name + "'.");
            }
            // Stored only after both checks pass; a throw leaves the old value in place and raises
            // no ModelChanged.
            mConfigurationParameters.SetValue(name, value);
            mOnModelChanged();
        }

        public virtual List<string> GetConfigurationParameterOptions(string parameterName)
        {
            return new List<string>();
        }

        /// <summary>Restores the default parameters and tells the controls.</summary>
        public void ResetBase()
        {
            // The event fires after the possibly overridden Reset has written its defaults, so
            // controls reload the final values.
            Reset();
            mOnModelChanged();
        }

        /// <summary>Sets the parameters to their defaults: empty unless the rule says otherwise.</summary>
        protected virtual void Reset()
        {
            foreach (RunConfigParameter parameter in mConfigurationParameters.Parameters)
            {
                parameter.Value = string.Empty;
            }
        }

        /// <summary>Whether a parameter value is valid; any value of a known parameter unless the rule says otherwise.</summary>
        protected virtual bool ValidateConfiguration(string parameterName, string parameterValue)
        {
            // This repeats the test SetConfigurationParameter has already made, so the base
            // accepts any value, including an empty string.
            return mConfigurationParameters.Contains(parameterName);
        }

        protected abstract string GetDescription();

        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement(XML_ELEMENT_PARAMETER_DEF);
            writer.WriteAttributeString(XML_ATTRIBUTE_NAME, Name);
            foreach (RunConfigParameter parameter in mConfigurationParameters.Parameters)
            {
                writer.WriteStartElement(XML_ELEMENT_PARAMETER);
                writer.WriteAttributeString(XML_ATTRIBUTE_NAME, parameter.Name);
                writer.WriteAttributeString(XML_ATTRIBUTE_VALUE, parameter.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void FromXml(XmlElement element)
        {
            // GetElementsByTagName searches all descendants, not only direct children. Unknown
            // names are skipped, but a known parameter whose value ValidateConfiguration refuses
            // throws InvalidConfigActionException and stops the load part-way, leaving earlier
            // parameters already set.
            foreach (XmlElement parameter in element.GetElementsByTagName(XML_ELEMENT_PARAMETER))
            {
                string name = parameter.GetAttribute(XML_ATTRIBUTE_NAME);
                if (mConfigurationParameters.Contains(name))
                {
                    SetConfigurationParameter(name, parameter.GetAttribute(XML_ATTRIBUTE_VALUE));
                }
            }
        }

        public static string NameFromXml(XmlElement element)
        {
            // Returns an empty string when the attribute is missing, as XmlElement.GetAttribute
            // does.
            return element.GetAttribute(XML_ATTRIBUTE_NAME);
        }

        private void mOnModelChanged()
        {
            // Checked because invoking an event that has no subscribers would throw a
            // NullReferenceException.
            if (ModelChanged != null)
            {
                ModelChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The availability rules of a run event: it is available when every rule allows it.</summary>
        public class AvailabilityRules
        {
            private readonly List<RunEventAvailability> mRules = new List<RunEventAvailability>();

            public List<RunEventAvailability> Rules
            {
                get { return mRules; }
            }

            public void AddRule(RunEventAvailability rule)
            {
                mRules.Add(rule);
            }

            /// <summary>
            /// An empty rule list means the event is available.
            /// </summary>
            public bool IsAvailable()
            {
                foreach (RunEventAvailability rule in mRules)
                {
                    if (!rule.IsAvailable())
                    {
                        return false;
                    }
                }
                return true;
            }

            public string MakeAvailabilityRequirementsMessage()
            {
                string message = string.Empty;
                foreach (RunEventAvailability rule in mRules)
                {
                    if (!rule.IsAvailable())
                    {
                        // Only failing rules contribute, one line each; TrimEnd drops the last
                        // newline, and when every rule passes the message is empty.
                        message += rule.MakeAvailabilityRequirementsMessage() + "\n";
                    }
                }
                return message.TrimEnd('\n');
            }
        }
    }
}
