/*
 * An XML-deserialized map from parent test IDs to trees of variables and values, whose leaves name
 * child test IDs of a permutation family. Initialize must run after Maps is loaded; it records the
 * parent IDs and rejects duplicates. GetActiveChildId and GetChildTestIdsForParent rely on that
 * list, while GetParentTestId and GetRequiredPermutationTermsForChild walk Maps directly. Each
 * lookup recurses through nested MapVariable and MapValue elements, where a value either names a
 * child ID or embeds another variable. An ID found in no map is passed back unchanged, so ordinary
 * tests go through untouched.
 */
using System;
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
    public class TestMapSet
    {
        [System.Xml.Serialization.XmlArray("Maps")]
        [System.Xml.Serialization.XmlArrayItem("Map")]
        public Map[] Maps;

        public class Map
        {
            [System.Xml.Serialization.XmlAttribute("parentid")]
            public int ParentTestId;

            /// <summary>
            /// The root variable of this parent's tree; its values branch into child IDs or further
            /// variables.
            /// </summary>
            [System.Xml.Serialization.XmlElement("Variable")]
            public MapVariable MapVariable;

        }

        public class MapVariable
        {
            [System.Xml.Serialization.XmlAttribute("name")]
            public string Name;

            [System.Xml.Serialization.XmlArray("Values")]
            [System.Xml.Serialization.XmlArrayItem("Value")]
            public MapValue[] MapValues;

        }

        public class MapValue
        {

            [System.Xml.Serialization.XmlAttribute("name")]
            public string Name;

            /// <summary>
            /// Kept as text and parsed only at lookup time; each search treats non-numeric text in
            /// its own way.
            /// </summary>
            [System.Xml.Serialization.XmlElement("childid")]
            public string ChildTestId;

            [System.Xml.Serialization.XmlElement("Variable")]
            public MapVariable EmbeddedMapVariable;

            /// <summary>
            /// A value needs a name and at least one of a child ID or an embedded variable; having
            /// both still counts as valid.
            /// </summary>
            public bool IsValid()
            {
                if (string.IsNullOrEmpty(Name))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(ChildTestId) && EmbeddedMapVariable == null)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Runs the same checks as IsValid in the same order; returns an empty string when the
            /// value is valid.
            /// </summary>
            public string GetInvalidStateDescription()
            {
                if (string.IsNullOrEmpty(Name))
                {
                    return "No name provided.";
                }

                if (string.IsNullOrEmpty(ChildTestId) && EmbeddedMapVariable == null)
                {
                    return "Has neither a child test ID nor an embedded map variable";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Filled only by Initialize. Until it runs, GetActiveChildId and GetChildTestIdsForParent
        /// treat every ID as a test without permutations.
        /// </summary>
        private readonly List<int> mParentTestIds = new List<int>();

        /// <summary>
        /// Call once, after Maps is set. A null Maps throws NullReferenceException, and a second
        /// call finds the first ID already recorded and throws.
        /// </summary>
        public void Initialize()
        {
            foreach (Map map in Maps)
            {
                // Example: two Map elements with parentid 5 make the second one throw
                // FormatException.
                if (mParentTestIds.Contains(map.ParentTestId))
                {
                    throw new System.FormatException("In testmap.xml, Map parentid=" + map.ParentTestId +
                                                      " is listed more than once.");
                }
                mParentTestIds.Add(map.ParentTestId);
            }
        }

        /// <summary>
        /// Some tests, such as a Limit Test, produce a family of results,
        /// each of which is independent (i.e. there is no statistical data
        /// shared between permutations of the test).  Each of these tests
        /// would be a "child" for this scheme.  A default parent would be
        /// created when a user selects one of these tests in an extension
        /// module, and one new child would be created per permutation.
        /// Each child will contain stat families that are unique to that
        /// child only.
        /// This is still a little foggy in my mind, but it's probably enough
        /// to just pass the childTestId.
        /// 
        /// </summary>
        /// <param name="childTestId"></param>
        /// <returns></returns>
        public int GetParentTestId(int childTestId)
        {
            bool found;

            // Maps are searched in document order, and the first map whose tree holds the child
            // supplies the parent ID.
            foreach (Map map in Maps)
            {
                found = mRecursiveSearchForChildId(map.MapVariable, childTestId);

                if (found)
                {
                    return map.ParentTestId;
                }
            }

            // Note: this is not an error if 'childTestId' == the id of a regular (non-permutation) test.
            return childTestId;
         }

        /// <summary>
        /// Depth-first search. A value with neither a childid nor an embedded variable, or with a
        /// non-numeric childid, ends the search of the whole variable with false, so later siblings
        /// are not looked at.
        /// </summary>
        private bool mRecursiveSearchForChildId(MapVariable mapVariable, int permutationChildId)
        {
            foreach (MapValue mapValue in mapVariable.MapValues)
            {
                if (mapValue.ChildTestId == null)
                {
                    if (mapValue.EmbeddedMapVariable == null)
                    {
                        return false;
                    }

                    // Returns only on a hit; a miss moves on to the next sibling value.
                    bool found = mRecursiveSearchForChildId(mapValue.EmbeddedMapVariable, permutationChildId);
                    if (found)
                    {
                        return true;
                    }
                }
                else
                {
                    int embeddedChildId; 
                    try
                    {
                        // Only FormatException is caught here; a number outside the int range
                        // raises OverflowException to the caller.
                        embeddedChildId = Int32.Parse(mapValue.ChildTestId);
                        if (embeddedChildId == permutationChildId)
                        {
                            return true;
                        }
                    }
                    catch (System.FormatException)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the branch currently selected in Config. Returns the ID unchanged for a
        /// non-parent, -1 when the root variable has no Config value, and a child ID otherwise; it
        /// throws when no value is selected.
        /// </summary>
        public int GetActiveChildId(int permutationParentId)
        {
            if (!mParentTestIds.Contains(permutationParentId))  // Just some integrity checking.
            {
                // This may be a Test that doesn't have permutations, or it may be a
                // child within the permutation family with no nested children (sibling?).
                // In either case, we're not interested in the active child.
                return permutationParentId;
            }

            foreach (Map map in Maps)
            {
                if (map.ParentTestId == permutationParentId)
                {
                    // The path text starts as, for example, "ID 7" and grows at each level to
                    // place any error message.
                    int childID = mRecursiveSearchForActiveChildId(map.MapVariable, "ID " + map.ParentTestId.ToString());
                    // -2 means the root variable has an empty Config value, so the caller gets -1
                    // and the IDs are left as they are.
                    if (childID == -2)
                    {
                        // We're in a different mode.  Don't manipulate IDS.
                        return(-1);
                    }
                    // -1 means no value at some level was set to "1.0".
                    if (childID == -1)
                    {
                        throw new ArgumentException();
                    }
                    return childID;
                }
            }
            // Reached only when an ID recorded by Initialize is in no map, for example when Maps
            // was replaced after Initialize.
            throw new System.SystemException("Internal error: failed to process parentID "
                                             + permutationParentId.ToString());
        }

        /// <summary>
        /// Returns every child ID under the parent, depth-first in document order, or a one-item
        /// list holding the ID itself when it is not a recorded parent.
        /// </summary>
        public List<int> GetChildTestIdsForParent(int permutationParentId)
        {
            List<int> result = new List<int>();
            if (!mParentTestIds.Contains(permutationParentId))  // Just some integrity checking.
            {
                // This may be a Test that doesn't have permutations, or it may be a
                // child within the permutation family with no nested children (sibling?).
                // In either case, we're not interested in the active child.
                result.Add(permutationParentId);
                return result;
            }

            foreach (Map map in Maps)
            {
                if (map.ParentTestId == permutationParentId)
                {
                    try
                    {
                        mRecursiveSearchForAllChildIds(map.MapVariable, ref result);
                    }
                    catch (FormatException)
                    {
                        throw new System.FormatException("In testmap.xml, Map parentid=" + map.ParentTestId +
                                                          " is improperly formatted.");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the other searches, this one visits both the childid and the embedded variable of
        /// the same value, and it skips non-numeric IDs without an error.
        /// </summary>
        private static void mRecursiveSearchForAllChildIds(MapVariable mapVariable, ref List<int> result)
        {
            foreach (MapValue mapValue in mapVariable.MapValues)
            {
                if (mapValue.ChildTestId != null)
                {
                    try
                    {
                        Int32 embeddedChildId = Int32.Parse(mapValue.ChildTestId);
                        result.Add(embeddedChildId);
                    }
                    catch (System.FormatException)
                    {
                        // do nothing.
                    }
                }

                if (mapValue.EmbeddedMapVariable != null)
                {
                    mRecursiveSearchForAllChildIds(mapValue.EmbeddedMapVariable, ref result);
                }
            }
        }

        /// <summary>
        /// Example: variable "Rate" with values "R1" and "R2", where Config gives R2 the value
        /// "1.0". The path becomes "ID 7, Variable Rate, Value R2" and R2's childid is returned.
        /// The selection must equal "1.0" exactly. The first matching value wins. An empty
        /// MapValues array returns -1 without the empty-variable check.
        /// </summary>
        private int mRecursiveSearchForActiveChildId(MapVariable pVar, string cumulativePath)
        {
            foreach (MapValue value in pVar.MapValues)
            {
                // Checks the variable's own Config entry; the result is the same on every pass, so
                // in practice it decides on the first value.
                if (Config.GetInstance().GetVariable(pVar.Name) == string.Empty)
                {
                    return -2;
                }

                if (Config.GetInstance().GetVariable(value.Name) == "1.0")
                {
                    cumulativePath += (", Variable " + pVar.Name + ", Value " + value.Name);
                    if (value.ChildTestId == null)
                    {
                        if (value.EmbeddedMapVariable == null)
                        {
                            throw new System.FormatException("In testmap.xml, " + cumulativePath
                               + " provides neither a childid nor an embedded Variable (case sensitive)");
                        }
                        return(mRecursiveSearchForActiveChildId(value.EmbeddedMapVariable, cumulativePath));
                    }
                    else
                    {
                        try
                        {
                            return (Int32.Parse(value.ChildTestId));
                        }
                        catch (System.FormatException)
                        {
                            throw new System.FormatException("In testmap.xml, " + cumulativePath
                               + " has an invalid testID: " + value.ChildTestId);
                        }
                    }
                }
            }
            return (-1);
        }

        /// <summary>
        /// Returns the (variable, value) terms on the path to the child, innermost first. Example:
        /// A=a1 embeds B, and B=b2 has childid 12, so child 12 gives [B=b2, A=a1]. A test outside
        /// any map gives an empty list.
        /// </summary>
        public List<PermutationTerm> GetRequiredPermutationTermsForChild(int childId)
        {
            List<PermutationTerm> result = new List<PermutationTerm>();
            // For an ID that is in no map this is the ID itself, so only a map with that parentid
            // is searched.
            int parentId = GetParentTestId(childId);

            foreach (Map map in Maps)
            {
                if (map.ParentTestId == parentId)
                {
                    try
                    {
                        mRecursiveSearchForChildsRequiredPermutationTerms(childId, map.MapVariable, result);
                    }
                    catch (FormatException fe)
                    {
                        throw new System.FormatException("In testmap.xml, Map parentid=" + map.ParentTestId +
					                                        " is improperly formatted. " + fe.Message);
		            }
                }
            }

            return result;
        }

        private static bool mRecursiveSearchForChildsRequiredPermutationTerms(int childId, MapVariable pVar, List<PermutationTerm> requiredTerms)
        {
            foreach (MapValue value in pVar.MapValues)
            {
                // Values are checked only until the match is found; a malformed value after the
                // match does not throw.
                if (!value.IsValid())
                {
                    throw new System.FormatException(value.GetInvalidStateDescription());
                }

                PermutationTerm repetitionTerm = new PermutationTerm(pVar.Name, value.Name);
                bool foundValue;
                if (value.ChildTestId == null)
                {
                    foundValue = mRecursiveSearchForChildsRequiredPermutationTerms(childId, value.EmbeddedMapVariable, requiredTerms);
                }
                else
                {
                        // A plain string compare, so the childid "012" does not match 12, although
                        // the parsing searches would match it.
                        foundValue = value.ChildTestId == childId.ToString();
                    
                }

                if (foundValue)
                {
                    // The term is added after the deeper call has returned true, which puts the
                    // innermost term first in the list.
                    requiredTerms.Add(repetitionTerm);
                    return true;
                }
            }
            return false;
        }
    }
}
