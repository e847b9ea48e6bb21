/*
 * Holds one serializable, cloneable name/value setting with a caption and a description. Parse
 * creates an empty instance and lets RemoteAteUtilities.ParseAndSetProperties fill its properties
 * from a string. ToString gives "Name=Value". Value, Caption and Description start as empty
 * strings, while Name stays null under the parameterless constructor.
 */
using System;

using Agilent.Infiniium.AppFW.Remote;
using System.ComponentModel;

namespace TestStepLib.RunUntil
{
    [Serializable]
    public class RunConfigParameter : ICloneable
    {
        string mName;
        public string Name
        {
            get { return mName; }
            set { mName = value; } 
        }
        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }
        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }
        public string Caption
        {
            get { return mCaption; }
            set { mCaption = value; }            
        }

        /// <summary>
        /// The three-argument constructor does not set Value, so it keeps this empty default.
        /// </summary>
        string mValue = string.Empty;
        string mCaption = string.Empty;
        string mDescription = string.Empty;
        
        [Browsable( false )]
        public RunConfigParameter()
        {
        }

        [Browsable( false )]
        public RunConfigParameter( string name, string caption, string description )
        {
            mName = name;
            mCaption = caption;
            mDescription = description;
        }

        public RunConfigParameter( string name, string value, string caption, string description )
        {
            mName = name;
            mValue = value;
            mCaption = caption;
            mDescription = description;
        }

        [Browsable( false )]
        public static RunConfigParameter Parse(string parameter)
        {
            RunConfigParameter param = new RunConfigParameter();
            RemoteAteUtilities.ParseAndSetProperties( parameter, param );
            return param;
        }

        public override string ToString()
        {
            string s = string.Empty;
            // For example, Name "Rate" and Value "5" give "Rate=5"; a null Name gives "=5".
            s += Name + "=" + Value;
            return s;
        }

        #region ICloneable Members
        [Browsable( false )]
        public object Clone()
        {
            // A new object with the same four strings; because strings are immutable, changing
            // either copy later does not affect the other.
            return new RunConfigParameter( Name, Value, Caption, Description );
        }
        #endregion
    }
}
