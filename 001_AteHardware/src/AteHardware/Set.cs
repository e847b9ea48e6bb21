/*
 * Keeps an ordered list of distinct strings. Add and Remove turn null into an empty string and
 * trim whitespace before comparing, while Contains compares the value as given. The indexer and
 * enumeration follow insertion order.
 */
using System;
using System.Collections.Generic;

namespace Agilent.Infiniium.AppFW.Basics {
    public class Set: IEnumerable<string> {

        readonly List<string> mMembers = new List<string>();

        public string this[int pos] { get { return mMembers[pos]; } }

        public bool Contains(string value) { return mMembers.Contains(value); }

        // Add a value if it's not already there. Either way, returns true if the value was added;
        // false if it had been already in the set.
        public bool Add(string value) {
            // Null becomes empty and whitespace is trimmed, so Add(" x ") after Add("x") returns
            // false.
            if (value == null) { value = string.Empty; }
            value = value.Trim();
            foreach (string member in mMembers) if (member == value) {
                    return false;
                }
            mMembers.Add(value);
            return true;
        }

        public bool Remove(string value) {
            if (value == null) { value = string.Empty; }
            value = value.Trim();
            // List.Remove drops only the first match, which is enough because Add keeps members
            // unique.
            bool b = Contains(value);
            mMembers.Remove(value);
            return b;
        }

        public Int32 Count { get { return mMembers.Count; } }

        #region IEnumerable<string> Members

        public IEnumerator<string> GetEnumerator() { return mMembers.GetEnumerator(); }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

        #endregion
    }
}
