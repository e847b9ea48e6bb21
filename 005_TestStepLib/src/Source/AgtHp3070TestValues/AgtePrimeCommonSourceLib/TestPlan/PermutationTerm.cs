/*
 * One variable=value pair of a test-plan permutation, read and written as the XML attributes
 * variable and value, and compared by value.
 */
using System;
using System.Xml.Serialization;


namespace TestStepLib.TestPlan
{
    public class PermutationTerm
    {
        [XmlAttribute("value")]
        public string Value;

        [XmlAttribute("variable")]
        public string Variable;

        public PermutationTerm()
        {
        }

        /// <summary>
        /// Copies both fields; a null right throws NullReferenceException.
        /// </summary>
        public PermutationTerm(PermutationTerm right)
        {
            Variable = right.Variable;
            Value = right.Value;
        }

        public PermutationTerm(string variable, string value)
        {
            Variable = variable;
            Value = value;
        }


        /// 
        /// you probably won't need this method, which is for equality comparison
        /// 
        #region Test-Only-Type Methods
        public override string ToString()
        {
            return Variable + "=" + Value;
        }

        public override bool Equals(object right)
        {
            if (right == null)
            {
                return false;
            }

            // optimization for a common success case.
            if (Object.ReferenceEquals(this, right))
            {
                return true;
            }

            // if the types are different, they cannot be equal
            if (this.GetType() != right.GetType())
            {
                return false;
            }

            // The type check above guarantees that this cast succeeds.
            return mCompareMembers(this, right as PermutationTerm);
        }

        private static bool mCompareMembers(PermutationTerm left, PermutationTerm right)
        {
            return left.Variable == right.Variable && left.Value == right.Value;
        }

        public override int GetHashCode()
        {
            // Equal terms always hash alike, but ("ab","c") and ("a","bc") collide as well; null
            // members count as empty strings in the concatenation.
            return (this.Variable + this.Value).GetHashCode();
        }
        #endregion
    }
}
