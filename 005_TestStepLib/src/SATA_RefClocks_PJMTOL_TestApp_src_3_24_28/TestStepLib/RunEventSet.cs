/*
 * Decides when a repeated test run should stop by combining one repetition rule with a list of
 * event rules. The repetition rule and every event slot start as RunEventNull placeholders, and
 * the list starts with two slots. The run is finished when the repetition rule or any event
 * reports ConditionMet. The remaining members build text for the user: event and configuration
 * summaries, the remaining effort, and which events fired.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
    public class RunEventSet
    {
        /// <summary>
        /// Members below read entries 0 and 1 directly, so this list must always hold at least two
        /// entries. Entry 0 is the primary event and entry 1 the optional second event.
        /// </summary>
        private List<IRunEvent> mEventDefinitions = new List<IRunEvent>();
        private IRunEvent mRepetitionDefinition = new RunEventNull();

        /// <summary>
        /// Two placeholders are added so that reads of index 0 and 1 work before any event is
        /// chosen.
        /// </summary>
        public RunEventSet()
        {
            mEventDefinitions.Add(new RunEventNull());
            mEventDefinitions.Add(new RunEventNull());
        }

        public List<IRunEvent> EventDefinitions
        {
            get { return mEventDefinitions; }
            // A list assigned here must also hold at least two entries, or the indexed reads will
            // throw.
            set { mEventDefinitions = value; }
        }

        public bool EventConditionMet
        {
            get
            {
                // Scans the whole list, not just the first two slots, and stops at the first event
                // whose condition is met.
                foreach (IRunEvent eventDefn in mEventDefinitions)
                {
                    if (eventDefn.ConditionMet)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Description of attached Events.
        /// </summary>
        public string GetEventDescription()
        {
            string desc = "\r\n- Event:";
            // With two events A and B the result is "\r\n- Event:\r\n  A\r\n  OR\r\n  B". With one
            // event it stays on one line: "\r\n- Event: A".
            if (CompoundEvent)
            {
                desc += "\r\n  " + mEventDefinitions[0].Description;
                if (mEventDefinitions[1].Name != AteConstants.RUN_UNTIL_NONE)
                {
                    desc += "\r\n  OR";
                    desc += "\r\n  " + mEventDefinitions[1].Description;
                }
            }
            else
            {
                desc += " " + mEventDefinitions[0].Description;
            }
            return desc;
        }
        /// <summary>
        /// Desctiption of selected repetitions.
        /// </summary>
        public string GetRepetitionConfigurationDescription()
        {
            // Returns an empty string when the repetition rule has no configuration control
            // content, so callers can append the result unconditionally.
            string desc = this.mRepetitionDefinition.ConfigurationControl.Empty ?
                            string.Empty :
                            "\r\n- Repetition configuration:\r\n" +
                            mRepetitionDefinition.Name + ": " + mRepetitionDefinition.ConfigurationDescription;
            return desc;
        }
        /// <summary>
        /// Desctiption of selected events.
        /// </summary>
        public string GetEventConfigurationDescription()
        {
            string desc = string.Empty;
            // The heading is written only if at least one of the two slots has configuration, and
            // only those slots are listed.
            bool anyConfig = !(mEventDefinitions[0].ConfigurationControl.Empty && mEventDefinitions[1].ConfigurationControl.Empty);
            if (anyConfig)
            {
                desc += "\r\n- Event configuration:";
                if (!mEventDefinitions[0].ConfigurationControl.Empty)
                {
                    desc += "\r\n" + mEventDefinitions[0].Name + ": " + mEventDefinitions[0].ConfigurationDescription;
                }
                if (!mEventDefinitions[1].ConfigurationControl.Empty)
                {
                    desc += "\r\n" + mEventDefinitions[1].Name + ": " + mEventDefinitions[1].ConfigurationDescription;
                }
            }
            return desc;
        }

        public bool IsLastTrial
        {
            get 
            {
                // The whole run is on its last trial as soon as any one of the three rules says
                // so.
                bool isLastTrial = mRepetitionDefinition.IsLastTrial ||
                    mEventDefinitions[0].IsLastTrial ||
                    mEventDefinitions[1].IsLastTrial;
                return isLastTrial;
            }
        }

        public string GetRemainingEffortDescription(bool includeEvents)
        {
            string desc = mRepetitionDefinition.RemainingEffortDescription;
            if (includeEvents)
            {
                foreach (IRunEvent eventDefn in mEventDefinitions)
                {
                    // Slots set to RUN_UNTIL_NONE are skipped. With repetition text R and a single
                    // event E, the result is "R OR E".
                    if (eventDefn.Name != AteConstants.RUN_UNTIL_NONE)
                    {
                        desc += " OR " + eventDefn.RemainingEffortDescription;
                    }
                }
            }
            return desc;
        }
        /// <summary>
        /// Tells whether the required repetitions or the events have done.
        /// False indicates that the required repetitions and the expected events haven't finished.
        /// </summary>
        public bool ConditionMet
        {
            get
            {
                // A single satisfied rule ends the run; the rules are joined by OR, not AND.
                bool ret = mRepetitionDefinition.ConditionMet || EventConditionMet;
                return ret;
            }
        }

        public bool EventDefined
        {
            get { return mEventDefinitions[0].Name != AteConstants.RUN_UNTIL_NONE; }
        }

        public bool CompoundEvent
        {
            // Only slot 1 decides whether there is a second event; slot 0 is not checked here.
            get { return mEventDefinitions[1].Name != AteConstants.RUN_UNTIL_NONE; }
        }
        /// <summary>
        /// Returns a detailed message of the met events. It returns an empty string if no event occurred.
        /// </summary>
        public string MakeEventsDetectedMessage()
        {
            if (!EventConditionMet)
            {
                return string.Empty;
            }
            string msg = string.Empty ;

            // With events A and B both met, the message is "Events detected: \n" followed by each
            // quoted name and a "\n AND \n" after it. With only A met, it is "Event detected: "
            // followed by the quoted name.
            string plural = MultipleEventConditionsMet ? "s" : string.Empty;
            msg += "Event" + plural + " detected: ";
            msg += MultipleEventConditionsMet ? "\n" : string.Empty;
            foreach (IRunEvent eventDefn in mEventDefinitions)
            {
                if (eventDefn.ConditionMet)
                {
                    msg += StringUtils.DoubleQuote(eventDefn.Name) ;
                    msg += "\n AND \n";
                }
            }
            // The separator is appended after every name, so it is trimmed here to remove the one
            // after the last name.
            msg = StringUtils.TrimEnd(msg, "\n AND \n");
            return msg;

        }
        
        public IRunEvent RepetitionDefinition
        {
            get { return mRepetitionDefinition; }
            set { mRepetitionDefinition = value; }
        }
        /// <summary>
        /// Returns the names of the occurred events. It returns an empty list if 
        /// no event occurred.
        /// </summary>
        public List<string> GetOccurredRunEventNames()
        {
            List<string> eventNameList = new List<string>();
            foreach (IRunEvent eventDefn in mEventDefinitions)
            {
                if (eventDefn.ConditionMet)
                {
                    eventNameList.Add(eventDefn.Name);
                }
            }
            return eventNameList;
        }
        
        public bool MultipleEventConditionsMet
        {
            get
            {
                // Returns true as soon as a second met event is found, without scanning the rest
                // of the list.
                bool occuredEventDetected = false;
                foreach (IRunEvent eventDefn in mEventDefinitions)
                {
                    if (eventDefn.ConditionMet)
                    {
                        if (occuredEventDetected)
                        {
                            return true;
                        }
                        occuredEventDetected = true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// <returns>Returns the events description.</returns>
        /// </summary>
        public override string ToString()
        {
            string eventsStr = EventDefinitions[0].Name;
            // Slot 1 is added only if it exists and is not RUN_UNTIL_NONE, giving for example
            // "A,B", or just "A" when there is one event.
            if (EventDefinitions.Count > 1 && EventDefinitions[1].Name != AteConstants.RUN_UNTIL_NONE)
            {
                eventsStr = eventsStr + "," + EventDefinitions[1].Name;
            }
            return eventsStr;
        }

    }
}
