/*
 * Ordered set of named run parameters held in an array and looked up by name without regard to
 * case. The name-based Add skips duplicates, while Add of a ready parameter appends without
 * checking. GetValue returns an empty string for an unknown name, whereas SetValue throws
 * ArgumentException. Clone copies each parameter through its own Clone.
 */
using System;
using System.Collections.Generic;

namespace TestStepLib.RunUntil
{
	/// <summary>
	/// Summary description for RunConfigParameterSet.
	/// </summary>
    [Serializable]
    public class RunConfigParameterSet : ICloneable
    {
        private RunConfigParameter[] mParameters = new RunConfigParameter[] {};
        public RunConfigParameter[] Parameters
        {
            get { return mParameters; }
            set { mParameters = value; }
        }

        public void Add(string parameterName, string parameterCaption, string parameterDescription)
        {
            if (!Contains(parameterName))
                Add(new RunConfigParameter(parameterName, parameterCaption, parameterDescription));
        }

        public void Add(RunConfigParameter parameter)
        {
            // Each add copies the whole array into one a slot larger, so building n parameters
            // copies about n²/2 elements.
            RunConfigParameter[] tmp = new RunConfigParameter[mParameters.Length + 1];
            mParameters.CopyTo(tmp, 0);
            tmp[mParameters.Length] = parameter;
            mParameters = tmp;
        }

        public string GetValue(string name)
        {
            foreach (RunConfigParameter ucp in mParameters)
            {
                if (ucp.Name.ToLower() == name.ToLower())
                {
                    return ucp.Value;
                }
            }

            return string.Empty;
        }

        public void SetValue(string name, string value)
        {
            foreach (RunConfigParameter ucp in mParameters)
            {
                if (ucp.Name.ToLower() == name.ToLower())
                {
                    ucp.Value = value;
                    return;
                }
            }

            throw new ArgumentException("Parameter '" + name + "' does not exist.");
        }

        public override string ToString()
        {
            // Example: A=1 and B=2 give "Parameters=A,1,B,2", and an empty set gives an empty
            // string.
            string result = (Parameters.Length == 0 ? string.Empty : "Parameters=");
            foreach (RunConfigParameter parameter in Parameters)
            {
                result += parameter.Name + "," + parameter.Value + ",";
            }

            // Removes every trailing comma, so a last value that is empty loses its separator too:
            // A=1 with an empty B gives "Parameters=A,1,B".
            result = result.TrimEnd(','); 

            return result;
        }

        public object Clone()
        {
            RunConfigParameterSet copy = new RunConfigParameterSet();
            foreach (RunConfigParameter parameter in this.mParameters)
            {
                // Uses the appending Add, so duplicate names in the source stay duplicated in the
                // copy.
                copy.Add((RunConfigParameter)parameter.Clone());
            }

            return copy;
        }

        public bool Contains(string parameterName)
        {
            foreach (RunConfigParameter parameter in this.Parameters)
            {
                if (parameter.Name.ToLower() == parameterName.ToLower())
                    return true;
            }

            return false;
        }
    }
}
