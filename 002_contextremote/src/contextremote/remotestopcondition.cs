using System;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that represents a measurement stop condition.
    /// </summary>
    [Serializable]
    [Obsolete( "Now use properties 'IRemoteAte.RunRepetition' and 'IRemoteAte.NumRuns'." )]
    public class StopCondition
    {
        /// <summary>
        /// Defines the set of possible stop conditions that users may select from.
        /// </summary>
        public enum EventType
        {
            /// <summary>
            /// Run an unlimited number of runs.
            /// </summary>
            RunForever,

            /// <summary>
            /// End the measurement after a given number of test executions.
            /// The number of test executions must be set using the <see cref="StopCondition.Count" /> property.
            /// </summary>
            RunCount,
        }

        private StopCondition.EventType mEvent = StopCondition.EventType.RunCount;

        /// <summary>
        /// Defines the type of this stop condition.  One of <see cref="EventType" />
        /// </summary>
        public StopCondition.EventType Event
        {
            get { return mEvent; }
            set { mEvent = value; }
        }

        private long mCount = 1;

        /// <summary>
        /// This property is only used when <see cref="Event" /> is set to <see cref="EventType.RunCount" />.
        /// This property sets the duration of measurement in terms of trials.
        /// The default value is 1.
        /// </summary>
        public long Count
        {
            get { return mCount; }
            set { mCount = value; }
        }

        [Browsable( false )]
        public static StopCondition Parse(string definition)
        {
            StopCondition stopCondition = new StopCondition();

            RemoteAteUtilities.ParseAndSetProperties( definition, stopCondition );

            return stopCondition;
        }

        public override string ToString()
        {
            string retStr = "Event=" + Event;
            if ( Event == StopCondition.EventType.RunCount )
            {
                retStr += ";Count=" + Count;
            }

            return retStr;
        }
    }
}
