using System;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable name value pair object to hold Extra Result data collected
    /// during the testing and placed in the results of <see cref="IRemoteAte.RequestResults(ResultOptions)" />
    /// </summary>
    [Serializable]
    public class ExtraDataPoint
    {
        private readonly string mName;
        private readonly object mValue;

        [System.ComponentModel.Browsable( false )]
        public ExtraDataPoint( string name, object value )
        {
            mName = name;
            mValue = value;
        }

        public string Name
        {
            get { return mName; }
        }

        public object Value
        {
            get { return mValue; }
        }
    }
}
