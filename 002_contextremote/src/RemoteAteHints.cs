/*
 * Builds help text for remote commands on the type held in ContextHelpMgr.I.RemoteAteType, in ARSL
 * command-line form and in C# form. Callers register properties and methods by name through the
 * Add methods. Each Add checks the name by reflection, stores a PropertyData or MethodData record,
 * then clears and rebuilds every format list of that kind from all stored records. Example lines
 * come from a static ArslFormatExamples or CSharpFormatExamples property on the value type or
 * first-parameter type, and otherwise from placeholders. Make joins the lists and the sorted
 * ToolTipValueInfo entries into a RemoteHint, and the static helpers wrap this for a single member
 * or a config variable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Agilent.Infiniium.AppFW.Remote.ContextHelp
{
    /// <summary>
    /// This utility can be used to create RemoteAte help related commands.
    /// It can be used from plugin code.
    /// To Use:
    /// 1.	Use the Add* methods to descibe the commands.
    ///	        The description formats are tied to the IRemoteAte interface.
    /// 2.	Use the Make method to construct a RemoteHint with the help text.
    /// </summary>
    [Browsable(false)]
    public class RemoteHintFactory
    {
        /// <summary>
        /// The list getters return the live internal lists, not copies, so callers such as
        /// MakeForConfigVar can add lines directly. A later AddProperty clears all four property
        /// lists and a later AddMethod clears all four method lists, which drops such direct
        /// additions.
        /// </summary>
        public List<string> ArslPropertyFormats
        {
            get { return mArslPropertyFormats; }
        }

        public List<string> ArslPropertyOptionFormats
        {
            get { return mArslPropertyOptionFormats; }
        }

        public List<string> ArslMethodFormats
        {
            get { return mArslMethodFormats; }
        }

        public List<string> ArslMethodOptionFormats
        {
            get { return mArslMethodOptionFormats; }
        }

        public List<string> CSharpPropertyFormats
        {
            get { return mCSharpPropertyFormats; }
        }

        public List<string> CSharpPropertyOptionFormats
        {
            get { return mCSharpPropertyOptionFormats; }
        }

        public List<string> CSharpMethodFormats
        {
            get { return mCSharpMethodFormats; }
        }

        public List<string> CSharpMethodOptionFormats
        {
            get { return mCSharpMethodOptionFormats; }
        }

        /// <summary>
        /// Value descriptions that Make renders into RemoteHint.Values; the list overloads of
        /// AddValueInfo re-sort this by name, while the single-value overload appends without
        /// sorting.
        /// </summary>
        public List<ToolTipValueInfo> ValueInfo
        {
            get { return mValueInfo; }
        }

        ///<summary>
        /// A helper class to describe a method.
        ///</summary>
        public class MethodData
        {
            /// <summary>
            /// Reflection data for the checked method; only its return type and its first parameter
            /// type shape the generated lines.
            /// </summary>
            private readonly MethodInfo mInfo;
            private readonly string mName;
            /// <summary>
            /// May be null, in which case no option discovery lines are produced for this method.
            /// </summary>
            private readonly OptionInfo mOptionInfo;
            /// <summary>
            /// Placeholder text shown inside angle brackets, so level gives &lt;level&gt;; it may
            /// be empty after trimming.
            /// </summary>
            private readonly string mParameterName;

            public MethodData(string name, MethodInfo info, string parameterName, OptionInfo optionInfo)
            {
                mName = name;
                mInfo = info;
                mParameterName = parameterName;
                mOptionInfo = optionInfo;
            }

            public string Name
            {
                get { return mName; }
            }

            public MethodInfo Info
            {
                get { return mInfo; }
            }

            public OptionInfo OptionInfo
            {
                get { return mOptionInfo; }
            }

            public string ParameterName
            {
                get { return mParameterName; }
            }
        }

        ///<summary>
        /// A helper class to describe a get options command.
        ///</summary>
        public class OptionInfo
        {
            /// <summary>
            /// Argument text written into the generated GetAllOptions and GetCurrentOptions calls.
            /// </summary>
            private readonly string mParameterName;
            /// <summary>
            /// Element type name for the C# option lines; for example Double yields Double[] opt =
            /// (Double[])ref.GetAllOptions(...).
            /// </summary>
            private readonly string mResultType;

            /// <summary>
            /// Each of the first two flags adds one discovery line per language when set;
            /// GetAllOptionsForMember instead makes the format builders throw
            /// NotSupportedException.
            /// </summary>
            private bool mGetAllOptions;
            private bool mGetAllOptionsForMember;
            private bool mGetCurrentOptions;

            /// <summary>
            /// All three flags start false; set them after construction to choose which discovery
            /// lines appear.
            /// </summary>
            public OptionInfo(string parameterName, string resultType)
            {
                mParameterName = parameterName;
                mResultType = resultType;
            }

            public bool GetAllOptions
            {
                get { return mGetAllOptions; }
                set { mGetAllOptions = value; }
            }

            public bool GetCurrentOptions
            {
                get { return mGetCurrentOptions; }
                set { mGetCurrentOptions = value; }
            }

            public bool GetAllOptionsForMember
            {
                get { return mGetAllOptionsForMember; }
                set { mGetAllOptionsForMember = value; }
            }

            public string ParameterName
            {
                get { return mParameterName; }
            }

            public string ResultType
            {
                get { return mResultType; }
            }
        }

        ///<summary>
        /// A helper class to describe a property.
        ///</summary>
        public class PropertyData
        {
            /// <summary>
            /// Reflection data used for the getter line, the CanWrite check and the property type
            /// that decides the placeholder shape.
            /// </summary>
            private readonly PropertyInfo mInfo;
            private readonly string mName;
            private readonly OptionInfo mOptionInfo;
            /// <summary>
            /// Filled from the parameterName constructor argument and used as the placeholder name
            /// in setter lines.
            /// </summary>
            private readonly string mValueName;

            public PropertyData(string name, PropertyInfo info, string parameterName, OptionInfo optionInfo)
            {
                mName = name;
                mInfo = info;
                mValueName = parameterName;
                mOptionInfo = optionInfo;
            }

            public string Name
            {
                get { return mName; }
            }

            public PropertyInfo Info
            {
                get { return mInfo; }
            }

            public OptionInfo OptionInfo
            {
                get { return mOptionInfo; }
            }

            public string ValueName
            {
                get { return mValueName; }
            }
        }

        /// <summary>
        /// Generated lines, one entry per output line; Make appends a line break to each, so an
        /// empty entry becomes a blank line between example groups.
        /// </summary>
        private readonly List<string> mArslMethodFormats = new List<string>();
        private readonly List<string> mArslMethodOptionFormats = new List<string>();
        private readonly List<string> mArslPropertyFormats = new List<string>();
        private readonly List<string> mArslPropertyOptionFormats = new List<string>();

        private readonly List<string> mCSharpMethodFormats = new List<string>();
        private readonly List<string> mCSharpMethodOptionFormats = new List<string>();
        private readonly List<string> mCSharpPropertyFormats = new List<string>();
        private readonly List<string> mCSharpPropertyOptionFormats = new List<string>();
        /// <summary>
        /// Every registered member stays here for the factory's lifetime; the format lists are
        /// always rebuilt from these records, so earlier members reappear after each Add.
        /// </summary>
        private readonly List<MethodData> mMethodData = new List<MethodData>();
        private readonly List<PropertyData> mPropertyData = new List<PropertyData>();
        private readonly List<ToolTipValueInfo> mValueInfo = new List<ToolTipValueInfo>();

        ///<summary>
        /// Add a IRemoteAte property that has no value name.
        ///</summary>
        ///<param name="propertyName">The property name.</param>
        public void AddProperty(string propertyName)
        {
            // Passes an empty parameter name, so a writable property without examples gets a
            // setter placeholder with nothing between the angle brackets.
            AddProperty(propertyName, string.Empty);
        }

        ///<summary>
        /// Add a IRemoteAte property that has a <paramref name="parameterName"/> and no option getter.
        ///</summary>
        ///<param name="propertyName">The property name.</param>
        public void AddProperty(string propertyName, string parameterName)
        {
            // A null option description means no option discovery lines for this property.
            AddProperty(propertyName, parameterName, null);
        }

        ///<summary>
        /// Add a IRemoteAte property that has a <paramref name="parameterName"/> and explicit option getter.
        ///</summary>
        ///<param name="propertyName">The property name.</param>
        ///<param name="parameterName">A name for the paramter such as level or channel.</param>
        ///<param name="optionsGetterInfo">A description of the options.</param>
        public void AddProperty(string propertyName, string parameterName, OptionInfo optionsGetterInfo)
        {
            // Trim throws NullReferenceException on a null name; trimming both names keeps stray
            // spaces out of the reflection lookup and the generated text.
            propertyName = propertyName.Trim();
            parameterName = parameterName.Trim();

            // Type.GetProperty matches the name case-sensitively and throws
            // AmbiguousMatchException when more than one property has it; a null result means no
            // public property of that name exists.
            PropertyInfo propertyInfo = ContextHelpMgr.I.RemoteAteType.GetProperty(propertyName);
            if (propertyInfo == null)
            {
                throw new ArgumentException("RemoteHintHelper.AddProperty: IRemoteAte does not contain property " +
                                            propertyName);
            }

            // The record is stored before the rebuild, so if the rebuild throws, for example on
            // GetAllOptionsForMember, the record stays and every later property rebuild meets it
            // again.
            mPropertyData.Add(new PropertyData(propertyName, propertyInfo, parameterName, optionsGetterInfo));
            // Rebuilds all property lists from scratch instead of appending, so output order
            // follows registration order.
            mMakePropertyFormats();
        }

        ///<summary>
        /// Add a IRemoteAte method that has no parameters.
        ///</summary>
        ///<param name="methodName">The method name.</param>
        public void AddMethod(string methodName)
        {
            // Empty parameter name and no options; if the method does take parameters, its
            // placeholder shows an empty name.
            AddMethod(methodName, string.Empty, null);
        }

        ///<summary>
        /// Add a IRemoteAte method that has a single parameter and no options getter.
        ///</summary>
        ///<param name="methodName">The method name.</param>
        public void AddMethod(string methodName, string parameterName)
        {
            AddMethod(methodName, parameterName, null);
        }

        ///<summary>
        /// AAdd a IRemoteAte method that has no parameters but uses an explicit options getter.
        ///</summary>
        ///<param name="methodName">The method name.</param>
        ///<param name="optionsGetterInfo">A description of the options.</param>
        public void AddMethod(string methodName, OptionInfo optionsGetterInfo)
        {
            AddMethod(methodName, string.Empty, optionsGetterInfo);
        }

        ///<summary>
        /// AAdd a IRemoteAte method that has a single parameter and uses an explicit options getter.
        ///</summary>
        ///<param name="methodName">The method name.</param>
        ///<param name="parameterName">A name for the paramter such as level or channel.</param>
        ///<param name="optionsGetterInfo">A description of the options.</param>
        public void AddMethod(string methodName, string parameterName, OptionInfo optionsGetterInfo)
        {
            // Null names throw NullReferenceException here; trimming keeps surrounding spaces out
            // of the lookup and the output.
            methodName = methodName.Trim();
            parameterName = parameterName.Trim();

            // GetMethod by name alone throws AmbiguousMatchException if the remote type has
            // overloads of this name, so only unique method names can be registered.
            MethodInfo methodInfo = ContextHelpMgr.I.RemoteAteType.GetMethod(methodName);
            if (methodInfo == null)
            {
                throw new ArgumentException("RemoteHintHelper.MethodNames: IRemoteAte does not contain method " +
                                            methodName);
            }

            mMethodData.Add(new MethodData(methodName, methodInfo, parameterName, optionsGetterInfo));
            // Clears and regenerates all four method lists from every stored MethodData.
            mMakeMethodFormats();
        }

        ///<summary>
        /// Add a "fixed" set of values; only supported if <paramref name="valueName"/> 
        /// is "Boolean".
        ///</summary>
        public void AddValueInfo(string valueName)
        {
            // An empty list asks for automatic values, which the next overload supports only for
            // the name boolean.
            AddValueInfo(valueName, new List<string>());
        }

        ///<summary>
        /// Add option values
        ///</summary>
        ///<param name="valueName">A name for the group of values.</param>
        ///<param name="values">The values.</param>
        public void AddValueInfo(string valueName, List<string> values)
        {
            // With an empty list the name is compared after ToLower, so Boolean or BOOLEAN match,
            // and the entry is stored under lowercase boolean with True and False; any other name
            // throws ArgumentException. A null list throws NullReferenceException.
            if (values.Count == 0)
            {
                if (valueName.ToLower() == "boolean")
                {
                    ToolTipValueInfo valueInfo = new ToolTipValueInfo(
                        "boolean", new List<string>(new[] {"True", "False"}));

                    ValueInfo.Add(valueInfo);
                }
                else
                {
                    throw new ArgumentException("RemoteHintHelper.AddValueInfo: No auto value generation for name: " +
                                                valueName);
                }
            }
            else
            {
                // The list is stored by reference, so later changes by the caller show up in the
                // hint text.
                ToolTipValueInfo valueInfo = new ToolTipValueInfo(valueName, values);
                ValueInfo.Add(valueInfo);
            }

            // Sorting after each add keeps value descriptions in name order in the tooltip, so
            // boolean comes before level.
            ValueInfo.Sort(new ValueInfoComparer());
        }

        /// <summary>
        /// Add a value.
        /// </summary>
        /// <param name="valueName">A name for the value.</param>
        /// <param name="value">The value.</param>
        public void AddValueInfo(string valueName, string value)
        {
            // A single value renders as <name> = value on one line; this overload does not
            // re-sort, so the entry stays last until the next list add sorts it.
            ValueInfo.Add(new ToolTipValueInfo(valueName, new List<string>(new[] {value})));
        }

        ///<summary>
        /// Make the tool-tip description.
        ///</summary>
        public RemoteHint Make()
        {
            // All text is built fresh on each call from the current lists, so Make can be called
            // again after more Adds.
            RemoteHint hint = new RemoteHint();

            // Each language section always starts with its usage line, even when nothing is
            // registered; headings are added only for non-empty lists.
            hint.ArslCommands += "ARSL CommandLine Utility: arsl -a <ip address of scope> -c " +
                                 StringUtils.DoubleQuote("<command>") + "\r\n\r\n";
            // Properties come before methods in both languages, each under its own heading, with
            // one line break after every stored entry.
            if (ArslPropertyFormats.Count > 0)
            {
                hint.ArslCommands += "----- IRemoteAte Properties -----\r\n";
                foreach (string commandString in ArslPropertyFormats)
                {
                    hint.ArslCommands += commandString + "\r\n";
                }
            }

            if (ArslMethodFormats.Count > 0)
            {
                hint.ArslCommands += "----- IRemoteAte Methods -----\r\n";
                foreach (string commandString in ArslMethodFormats)
                {
                    hint.ArslCommands += commandString + "\r\n";
                }
            }

            hint.CSharpCommands += "IRemoteAte ref = RemoteAteUtilities.GetRemoteAte(" +
                                   StringUtils.DoubleQuote("<ip address of scope>") + ");\r\n\r\n";

            if (CSharpPropertyFormats.Count > 0)
            {
                hint.CSharpCommands += "----- IRemoteAte Properties -----\r\n";
                foreach (string commandString in CSharpPropertyFormats)
                {
                    hint.CSharpCommands += commandString + "\r\n";
                }
            }

            if (CSharpMethodFormats.Count > 0)
            {
                hint.CSharpCommands += "----- IRemoteAte Methods -----\r\n";
                foreach (string commandString in CSharpMethodFormats)
                {
                    hint.CSharpCommands += commandString + "\r\n";
                }
            }

            // Values stays unset when no value info exists.
            if (ValueInfo.Count > 0)
            {
                hint.Values = mMakeRemoteToolTipValues(mValueInfo);
            }

            #region Option Formats

            // Option discovery text goes into separate fields. Each language gets one shared
            // heading when either its property list or its method list has entries, and property
            // lines come before method lines.
            if (ArslPropertyOptionFormats.Count > 0 || ArslMethodOptionFormats.Count > 0)
            {
                hint.ArslOptionCommands += "----- Run-time Parameter Discovery -----\r\n";
            }

            foreach (string optionString in ArslPropertyOptionFormats)
            {
                hint.ArslOptionCommands += optionString + "\r\n";
            }

            foreach (string optionString in ArslMethodOptionFormats)
            {
                hint.ArslOptionCommands += optionString + "\r\n";
            }

            if (CSharpPropertyOptionFormats.Count > 0 || CSharpMethodOptionFormats.Count > 0)
            {
                hint.CSharpOptionCommands += "----- Run-time Parameter Discovery -----\r\n";
            }

            foreach (string optionString in CSharpPropertyOptionFormats)
            {
                hint.CSharpOptionCommands += optionString + "\r\n";
            }

            foreach (string optionString in CSharpMethodOptionFormats)
            {
                hint.CSharpOptionCommands += optionString + "\r\n";
            }

            #endregion

            return hint;
        }

        private void mMakePropertyFormats()
        {
            // Returns without clearing when no properties are stored, leaving any directly added
            // property lines in place.
            if (mPropertyData.Count == 0)
            {
                return;
            }

            // Clearing first avoids duplicates, since every stored property is regenerated below.
            mArslPropertyFormats.Clear();
            mArslPropertyOptionFormats.Clear();
            mCSharpPropertyFormats.Clear();
            mCSharpPropertyOptionFormats.Clear();

            foreach (PropertyData propertyData in mPropertyData)
            {
                // ARSL and C# lines are built per property in the same pass, so both languages
                // list properties in the same order.
                mMakePropertyFormatsArsl(propertyData);
                mMakePropertyFormatsCSharp(propertyData);
            }
        }

        private void mMakePropertyFormatsArsl(PropertyData propertyData)
        {
            // Query form: a property named Level yields Level? plus a line break, and Make adds
            // another, leaving a blank line after it.
            mArslPropertyFormats.Add(propertyData.Info.Name + "?\r\n");

            // Examples come from the property type's static ArslFormatExamples list if it has one;
            // otherwise the list is empty.
            List<string> examples =
                mGetPropertySetExamples(propertyData.Info, ContextHelpMgr.RemoteLanguage.Arsl);
            foreach (string example in examples)
            {
                mArslPropertyFormats.Add(example);
            }

            // Option lines go to a separate list so Make can show them under the discovery
            // heading.
            if (propertyData.OptionInfo != null)
            {
                if (propertyData.OptionInfo.GetAllOptions)
                {
                    mArslPropertyOptionFormats.Add("GetAllOptions " +
                                                   StringUtils.SingleQuote(propertyData.OptionInfo.ParameterName));
                }
                if (propertyData.OptionInfo.GetCurrentOptions)
                {
                    mArslPropertyOptionFormats.Add("GetCurrentOptions " +
                                                   StringUtils.SingleQuote(propertyData.OptionInfo.ParameterName));
                }
                if (propertyData.OptionInfo.GetAllOptionsForMember)
                {
                    // Thrown after this record's GetAllOptions and GetCurrentOptions lines were
                    // already added, so the lists are left partly rebuilt.
                    throw new NotSupportedException("GetAllOptionsForMember is not supported.");
                }
            }

            // Placeholder setter lines appear only when the type supplied no examples and the
            // property has a setter, so read-only properties get just the query line. A writable
            // Level with ValueName level gives Level followed by <level> passed through
            // StringUtils.SingleQuote.
            if (examples.Count == 0 && propertyData.Info.CanWrite)
            {
                mArslPropertyFormats.Add(propertyData.Name + " " +
                                         StringUtils.SingleQuote("<" + propertyData.ValueName + ">") + "\r\n");

                // Array properties get a second line for several elements, such as
                // <level1,level2,etc.>.
                if (propertyData.Info.PropertyType.IsArray)
                {
                    mArslPropertyFormats.Add(
                        propertyData.Name + " " +
                        StringUtils.SingleQuote("<" + propertyData.ValueName + "1," + propertyData.ValueName + "2,etc.>") +
                        "\r\n");
                }
            }
        }

        private void mMakePropertyFormatsCSharp(PropertyData propertyData)
        {
            // Type.Name is the CLR name, so a double property Level yields Double var = ref.Level;
            // and an int array property yields Int32[] var = ...
            mCSharpPropertyFormats.Add(propertyData.Info.PropertyType.Name + " var = ref." + propertyData.Info.Name +
                                       ";\r\n");

            // C# examples come from the type's static CSharpFormatExamples list.
            List<string> examples =
                mGetPropertySetExamples(propertyData.Info, ContextHelpMgr.RemoteLanguage.CSharp);
            foreach (string example in examples)
            {
                mCSharpPropertyFormats.Add(example);
            }

            if (propertyData.OptionInfo != null)
            {
                if (propertyData.OptionInfo.GetAllOptions)
                {
                    mCSharpPropertyOptionFormats.Add(propertyData.OptionInfo.ResultType + "[] opt = (" +
                                                     propertyData.OptionInfo.ResultType + "[])ref.GetAllOptions(\"" +
                                                     propertyData.OptionInfo.ParameterName +
                                                     "\");");
                }
                if (propertyData.OptionInfo.GetCurrentOptions)
                {
                    mCSharpPropertyOptionFormats.Add(propertyData.OptionInfo.ResultType + "[] opt = (" +
                                                     propertyData.OptionInfo.ResultType +
                                                     "[])ref.GetCurrentOptions(\"" +
                                                     propertyData.OptionInfo.ParameterName +
                                                     "\");");
                }
                if (propertyData.OptionInfo.GetAllOptionsForMember)
                {
                    throw new NotSupportedException("GetAllOptionsForMember is not supported.");
                }
            }

            if (examples.Count == 0 && propertyData.Info.CanWrite)
            {
                // The right-hand side depends on the property type: strings go through
                // StringUtils.DoubleQuote, enums get the enum type name as prefix, arrays get an
                // initializer, and anything else gets a bare placeholder. For an enum type Mode
                // with ValueName mode this gives ref.Mode = Mode.<mode>;
                string result = "ref." + propertyData.Name + " = ";
                if (propertyData.Info.PropertyType == typeof (string))
                {
                    result += StringUtils.DoubleQuote("<" + propertyData.ValueName + ">");
                }
                else if (propertyData.Info.PropertyType.IsEnum)
                {
                    result += propertyData.Info.PropertyType.Name + ".<" + propertyData.ValueName + ">";
                }
                else if (propertyData.Info.PropertyType.IsArray)
                {
                    // An array type's Name already ends in [], so an int[] property with ValueName
                    // tap gives new Int32[]{<tap>}.
                    result += "new " + propertyData.Info.PropertyType.Name + "{<" + propertyData.ValueName + ">}";
                }
                else
                {
                    result += "<" + propertyData.ValueName + ">";
                }
                mCSharpPropertyFormats.Add(result + ";\r\n");


                // Second line for arrays shows several elements, such as new
                // Int32[]{<tap1,tap2,etc.>}.
                if (propertyData.Info.PropertyType.IsArray)
                {
                    mCSharpPropertyFormats.Add(
                        "ref." + propertyData.Name + " = new " + propertyData.Info.PropertyType.Name + "{<" +
                        propertyData.ValueName +
                        "1," + propertyData.ValueName + "2,etc.>};\r\n");
                }
            }
        }

        ///<summary>
        /// Get the property set examples based on the type the member.
        ///</summary>
        private List<string> mGetPropertySetExamples(PropertyInfo propertyInfo, ContextHelpMgr.RemoteLanguage language)
        {
            // Starts empty and stays empty for LabView or when a NullReferenceException is caught,
            // so callers fall back to placeholders.
            List<string> examples = new List<string>();
            try
            {
                if (propertyInfo != null)
                {
                    Type type = propertyInfo.PropertyType;
                    switch (language)
                    {
                        case ContextHelpMgr.RemoteLanguage.LabView:
                            break;
                        case ContextHelpMgr.RemoteLanguage.Arsl:
                            // The property name becomes the ARSL command word in front of each
                            // example.
                            examples = mGetArslExamples(type, propertyInfo.Name);
                            break;
                        case ContextHelpMgr.RemoteLanguage.CSharp:
                            examples = mGetCSharpPropertyExamples(type, propertyInfo.Name);
                            break;
                        default:
                            // Unlisted languages throw ArgumentOutOfRangeException; the catch
                            // below handles only NullReferenceException, so this reaches the
                            // caller.
                            throw new ArgumentOutOfRangeException("language");
                    }
                }
            }
            catch (NullReferenceException)
            {
            }
            // After a caught NullReferenceException, such as from an examples property that
            // returns null, the assignment never happened and the initial empty list is returned.
            return examples;
        }

        private List<string> mGetArslExamples(Type type, string commandName)
        {
            // Looks up a public property named ArslFormatExamples on the value type. GetValue is
            // called with a null target, so the property must be static, since reading an instance
            // property without a target throws TargetException.
            PropertyInfo info = type.GetProperty("ArslFormatExamples");
            if (info == null)
            {
                return new List<string>();
            }

            List<string> result = new List<string>();

            // The cast throws InvalidCastException if the value is not a List<List<string>>; a
            // null value makes the foreach throw NullReferenceException, which the caller catches.
            List<List<string>> examples = (List<List<string>>)info.GetValue(null, null);
            foreach (List<string> list in examples)
            {
                foreach (string example in list)
                {
                    // Each example becomes the command plus its argument passed through
                    // StringUtils.SingleQuote, so command Level with examples 1 and 2 gives two
                    // lines.
                    result.Add(commandName + " " + StringUtils.SingleQuote(example));
                }
                // Empty separator after each group, which Make turns into a blank line.
                result.Add(string.Empty);
            }

            return result;
        }

        private List<string> mGetCSharpPropertyExamples(Type type, string propertyName)
        {
            PropertyInfo info = type.GetProperty("CSharpFormatExamples");
            if (info == null)
            {
                return new List<string>();
            }

            List<string> result = new List<string>();

            // A null examples list or inner list is caught here, returning only the groups already
            // built.
            try
            {
                List<List<string>> examples = (List<List<string>>)info.GetValue(null, null);
                foreach (List<string> list in examples)
                {
                    foreach (string example in list)
                    {
                        // Each example string is treated as a C# statement that lacks only its
                        // semicolon.
                        result.Add(example + ";");
                    }
                    // Each group ends by assigning a variable named obj to the property, which the
                    // group's example lines are expected to create.
                    result.Add("ref." + propertyName + " = obj;\r\n");
                }
            }
            catch (NullReferenceException)
            {
            }

            return result;
        }

        private void mMakeMethodFormats()
        {
            // Returns without clearing when no methods are stored, leaving any directly added
            // method lines in place.
            if (mMethodData.Count == 0)
            {
                return;
            }

            mArslMethodFormats.Clear();
            mArslMethodOptionFormats.Clear();
            mCSharpMethodFormats.Clear();
            mCSharpMethodOptionFormats.Clear();

            foreach (MethodData methodData in mMethodData)
            {
                // Both languages regenerate per method in registration order.
                mMakeMethodFormatsArsl(methodData);
                mMakeMethodFormatsCSharp(methodData);
            }
        }

        private void mMakeMethodFormatsArsl(MethodData methodData)
        {
            // ARSL lines use no return-value prefix, hence the empty string.
            List<string> examples = mGetMethodExamples(methodData.Info, ContextHelpMgr.RemoteLanguage.Arsl,
                                                        string.Empty);
            foreach (string example in examples)
            {
                mArslMethodFormats.Add(example);
            }

            if (methodData.OptionInfo != null)
            {
                if (methodData.OptionInfo.GetAllOptions)
                {
                    // Unlike the property variant, the argument here is wrapped in literal double
                    // quotes rather than passed through StringUtils.SingleQuote.
                    mArslMethodOptionFormats.Add("GetAllOptions \"" + methodData.OptionInfo.ParameterName + "\"");
                }
                if (methodData.OptionInfo.GetCurrentOptions)
                {
                    mArslMethodOptionFormats.Add("GetCurrentOptions \"" + methodData.OptionInfo.ParameterName + "\"");
                }
                if (methodData.OptionInfo.GetAllOptionsForMember)
                {
                    throw new NotSupportedException("GetAllOptionsForMember is not supported.");
                }
            }

            // Placeholder lines are written only when the first parameter type supplied no
            // examples. A method with no parameters gets just its name; the early return skips
            // nothing, because option lines were handled above.
            if (examples.Count == 0)
            {
                if (methodData.Info.GetParameters().Length == 0)
                {
                    mArslMethodFormats.Add(methodData.Name + "\r\n");
                    return;
                }
                // Only the first parameter is described, so a method taking several still gets a
                // single placeholder.
                mArslMethodFormats.Add(methodData.Name + " " +
                                       StringUtils.SingleQuote("<" + methodData.ParameterName + ">") + "\r\n");

                if (methodData.Info.GetParameters()[0].ParameterType.IsArray)
                {
                    mArslMethodFormats.Add(
                        methodData.Name + " " +
                        StringUtils.SingleQuote(
                            "<" + methodData.ParameterName + "1," + methodData.ParameterName + "2,etc.>") + "\r\n");
                }
            }
        }

        private void mMakeMethodFormatsCSharp(MethodData methodData)
        {
            // Computed once so the same prefix, such as String var = , starts both the example
            // closing lines and the placeholder lines.
            string returnValue = mMakeReturnValueString(methodData.Info);

            // The return prefix is passed down so each example group's closing call captures the
            // result.
            List<string> examples = mGetMethodExamples(methodData.Info, ContextHelpMgr.RemoteLanguage.CSharp,
                                                        returnValue);
            foreach (string example in examples)
            {
                mCSharpMethodFormats.Add(example);
            }

            if (methodData.OptionInfo != null)
            {
                if (methodData.OptionInfo.GetAllOptions)
                {
                    mCSharpMethodOptionFormats.Add(methodData.OptionInfo.ResultType + "[] opt = (" +
                                                   methodData.OptionInfo.ResultType + "[])ref.GetAllOptions(\"" +
                                                   methodData.OptionInfo.ParameterName +
                                                   "\");");
                }
                if (methodData.OptionInfo.GetCurrentOptions)
                {
                    mCSharpMethodOptionFormats.Add(methodData.OptionInfo.ResultType + "[] opt = (" +
                                                   methodData.OptionInfo.ResultType + "[])ref.GetCurrentOptions(\"" +
                                                   methodData.OptionInfo.ParameterName +
                                                   "\");");
                }
                if (methodData.OptionInfo.GetAllOptionsForMember)
                {
                    throw new NotSupportedException("GetAllOptionsForMember is not supported.");
                }
            }

            if (examples.Count == 0)
            {
                if (methodData.Info.GetParameters().Length == 0)
                {
                    // Parameterless call; a Boolean-returning Reset produces Boolean var =
                    // ref.Reset();
                    mCSharpMethodFormats.Add(returnValue + "ref." + methodData.Name + "();\r\n");
                    return;
                }

                // The placeholder form follows the first parameter type: strings go through
                // StringUtils.DoubleQuote, and every other type, enums included, gets a bare
                // <name>.
                ParameterInfo parameterInfo = methodData.Info.GetParameters()[0];
                if (parameterInfo.ParameterType == typeof (string))
                {
                    mCSharpMethodFormats.Add(returnValue + "ref." + methodData.Name + "(" +
                                             StringUtils.DoubleQuote("<" + methodData.ParameterName + ">") +
                        ");\r\n");
                }
                else
                {
                    mCSharpMethodFormats.Add(returnValue + "ref." + methodData.Name + "(<" +
                                             methodData.ParameterName + ">);\r\n");
                    if (methodData.Info.GetParameters()[0].ParameterType.IsArray)
                    {
                        // Array parameters also get a multi-element initializer line, and this
                        // line carries no return-value prefix.
                        mCSharpMethodFormats.Add("ref." + methodData.Name + "(new " +
                                                 methodData.Info.GetParameters()[0].ParameterType.Name + "{<" +
                                                 methodData.ParameterName
                                                 + "1," + methodData.ParameterName + "2,etc.>});\r\n");
                    }
                }
            }
        }

        private static string mMakeReturnValueString(MethodInfo methodInfo)
        {
            string returnValue = string.Empty;
            // Void methods get no prefix; otherwise the CLR type name is used, so a method
            // returning string gives String var = and one returning int[] gives Int32[] var = .
            if (methodInfo.ReturnType != typeof (void))
            {
                returnValue = methodInfo.ReturnType.Name + " var = ";
            }
            return returnValue;
        }

        private List<string> mGetMethodExamples(MethodInfo methodInfo, ContextHelpMgr.RemoteLanguage language,
                                                 string returnValue)
        {
            // Examples are looked up on the first parameter's type only, so methods without
            // parameters always yield an empty list.
            List<string> examples = new List<string>();
            try
            {
                if (methodInfo != null)
                {
                    ParameterInfo[] parameters = methodInfo.GetParameters();
                    if (parameters.Length > 0)
                    {
                        Type type = parameters[0].ParameterType;
                        switch (language)
                        {
                            case ContextHelpMgr.RemoteLanguage.LabView:
                                break;
                            case ContextHelpMgr.RemoteLanguage.Arsl:
                                examples = mGetArslExamples(type, methodInfo.Name);
                                break;
                            case ContextHelpMgr.RemoteLanguage.CSharp:
                                examples = mGetCSharpMethodExamples(type, methodInfo.Name, returnValue);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("language");
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {
            }

            return examples;
        }

        private List<string> mGetCSharpMethodExamples(Type type, string methodName, string returnValue)
        {
            PropertyInfo info = type.GetProperty("CSharpFormatExamples");
            if (info == null)
            {
                return new List<string>();
            }

            List<string> result = new List<string>();

            try
            {
                List<List<string>> examples = (List<List<string>>)info.GetValue(null, null);
                foreach (List<string> list in examples)
                {
                    foreach (string example in list)
                    {
                        result.Add(example + ";");
                    }
                    // Closes each group with a call that passes obj, after the return capture; for
                    // a void method SetLevel this is ref.SetLevel(obj);
                    result.Add(returnValue + "ref." + methodName + "(obj);\r\n");
                }
            }
            catch (NullReferenceException)
            {
            }

            return result;
        }

        private static string mMakeRemoteToolTipValues(ICollection<ToolTipValueInfo> valueInfo)
        {
            // Returns empty text for an empty collection.
            if (valueInfo.Count == 0)
            {
                return string.Empty;
            }

            string result = string.Empty;
            foreach (ToolTipValueInfo info in valueInfo)
            {
                // Each entry becomes <name> = followed by its values. One value stays on the same
                // line, as in <level> = 5. Several values go on separate lines indented by four
                // spaces, as in <boolean> = One of the following: then True and False.
                result += "<" + info.Name + "> = ";
                // An entry with no values takes the else branch and prints the heading with
                // nothing under it.
                if (info.Values.Count == 1)
                {
                    result += info.Values[0];
                }
                else
                {
                    result += "One of the following:";
                    foreach (string value in info.Values)
                    {
                        result += "\r\n    " + value;
                    }
                }
                result += "\r\n";
            }
            return result;
        }

        #region Static convenience methods

        public static RemoteHint MakeSimpleSingleProperty(Type typeContainingProperty, string propertyName,
                                                           string valueName)
        {
            // Forwards with a fresh empty list, which requests automatic values from the property
            // type.
            return MakeSimpleSingleProperty(propertyName, valueName, new List<string>());
        }

        ///<summary>
        /// Generate RemoteAteHint simple property.
        ///</summary>
        ///<param name="propertyName">The property name.</param>
        ///<param name="valueName">The value name or auto-generated if empty.</param>
        ///<param name="values">the values or auto-generated if empty.</param>
        public static RemoteHint MakeSimpleSingleProperty(string propertyName, string valueName, List<string> values)
        {
            propertyName = propertyName.Trim();
            valueName = valueName.Trim();

            // Checked here as well as in AddProperty, because the type test below needs the
            // property type; this is the same case-sensitive lookup, which throws on ambiguous
            // names.
            PropertyInfo info = ContextHelpMgr.I.RemoteAteType.GetProperty(propertyName);
            if (info == null)
            {
                throw new ArgumentException(
                    "ContextHelpMgr.MakeRemoteHintProperty: " + ContextHelpMgr.I.RemoteAteType.Name +
                    " does not contain property " +
                    propertyName);
            }

            // Bool properties add True and False to the caller's own list, changing it. Enum
            // properties replace the local reference with StringUtils.EnumToStrings output. Other
            // types throw, so callers must pass values for strings and numbers.
            if (values.Count == 0) // empty means auto value generation.
            {
                if (info.PropertyType == typeof(bool))
                {
                    values.Add("True");
                    values.Add("False");
                }

                else if (info.PropertyType.IsEnum)
                {
                    values = StringUtils.EnumToStrings(info.PropertyType);
                }

                else
                {
                    throw new ArgumentException("ContextHelpMgr.MakeRemoteHintProperty(" + propertyName +
                                                "): No auto vaue generation for type: " +
                                                info.PropertyType.Name);
                }
            }

            RemoteHintFactory factory = new RemoteHintFactory();
            // Registered with the trimmed valueName as given; the default name value is applied
            // only afterwards and affects just the value description.
            factory.AddProperty(propertyName, valueName);
            if (string.IsNullOrEmpty(valueName))
            {
                valueName = "value";
            }
            // A copy goes to the factory so the stored ToolTipValueInfo does not share the
            // caller's list. If the list is empty here, for example an enum with no names,
            // AddValueInfo throws because the name is not boolean.
            factory.AddValueInfo(valueName, new List<string>(values));

            RemoteHint result = factory.Make();
            return result;
        }

        public static RemoteHint MakeSimpleSingleMethod(string methodName)
        {
            return MakeSimpleSingleMethod(methodName, string.Empty);
        }

        public static RemoteHint MakeSimpleSingleMethod(string methodName, string parameterName)
        {
            // Passes a new empty list, so automatic generation through this overload never changes
            // a caller's list.
            return MakeSimpleSingleMethod(methodName, parameterName, new List<string>());
        }

        ///<summary>
        /// Generate RemoteAteHint simple method.
        ///</summary>
        ///<param name="methodName">The property name.</param>
        ///<param name="parameterName">the method parameter name or auto-generated if empty.</param>
        ///<param name="values">the values or auto-generated if empty.</param>
        public static RemoteHint MakeSimpleSingleMethod(string methodName, string parameterName, List<string> values)
        {
            methodName = methodName.Trim();
            parameterName = parameterName.Trim();

            // GetMethod by name throws AmbiguousMatchException for overloaded names.
            MethodInfo info = ContextHelpMgr.I.RemoteAteType.GetMethod(methodName);
            if (info == null)
            {
                throw new ArgumentException("ContextHelpMgr.MakeSimpleSingleMethod: IRemoteAte does not contain method " +
                                            methodName);
            }
            ParameterInfo[] parameterInfos = info.GetParameters();

            // Values are generated only for methods with parameters, and only from the first
            // parameter's type. A bool gives True and False, added to the caller's list, an enum
            // gives its names, and any other type throws.
            if (parameterInfos.Length > 0 && values.Count == 0) // empty means auto value generation.
            {
                if (parameterInfos[0].ParameterType == typeof(bool))
                {
                    values.Add("True");
                    values.Add("False");
                }

                else if (parameterInfos[0].ParameterType.IsEnum)
                {
                    values = StringUtils.EnumToStrings(parameterInfos[0].ParameterType);
                }

                else
                {
                    throw new ArgumentException("ContextHelpMgr.MakeSimpleSingleMethod(" + methodName +
                                                "): No auto vaue generation for type: " +
                                                parameterInfos[0].ParameterType.Name);
                }
            }

            RemoteHintFactory factory = new RemoteHintFactory();
            factory.AddMethod(methodName, parameterName);
            // Without a parameter name no value description is added, so supplied or generated
            // values do not appear in the hint.
            if (!string.IsNullOrEmpty(parameterName))
            {
                factory.AddValueInfo(parameterName, new List<string>(values));
            }

            RemoteHint result = factory.Make();
            return result;
        }

        #endregion // Static convenience methods

        /// <summary>
        /// Added this helper to make the Config variable help/intellisense easier.
        /// </summary>
        public static RemoteHint MakeForConfigVar(string variableName, IList<string> values)
        {
            // Skips AddProperty and AddMethod and writes lines straight into the public lists,
            // since the config variable name is an argument to GetConfig and SetConfig rather than
            // a member of the remote type.
            string returnValue;
            RemoteHintFactory factory = new RemoteHintFactory();
            
            factory.ArslMethodFormats.Add("GetConfig " + StringUtils.SingleQuote(variableName) + "\r\n");
            factory.ArslMethodFormats.Add("SetConfig " + StringUtils.SingleQuote(variableName) + " " + StringUtils.SingleQuote("<value>") + "\r\n");
            // The member-option line names GetAllOptionsForMember, which the Add path rejects with
            // NotSupportedException; here it is written directly as text.
            factory.ArslMethodOptionFormats.Add("GetAllOptionsForMember " + StringUtils.SingleQuote("ConfigValues") + " " + StringUtils.SingleQuote(variableName));
            // Needs exactly one public GetConfig on the remote type: if it is missing,
            // mMakeReturnValueString reads a null MethodInfo and throws NullReferenceException,
            // and overloads make GetMethod throw AmbiguousMatchException.
            returnValue = mMakeReturnValueString(ContextHelpMgr.I.RemoteAteType.GetMethod("GetConfig"));
            factory.CSharpMethodFormats.Add(returnValue + "ref.GetConfig(\""+variableName+"\");\r\n");
            factory.CSharpMethodFormats.Add("ref.SetConfig(\"" + variableName + "\", \"<value>\");\r\n");
            factory.CSharpMethodOptionFormats.Add("ConfigInfo[] var = (ConfigInfo[])ref.GetAllOptionsForMember(\"ConfigValues\", \"" + variableName + "\")");
            // values must be non-empty, because an empty copy under the name value makes
            // AddValueInfo throw ArgumentException; a null values makes the List constructor throw
            // ArgumentNullException.
            factory.AddValueInfo("value", new List<string>(values));

            // Make sees the direct entries because no Add call ran afterwards to clear them.
            return factory.Make();
        }

        #region Helper classes

        /// <summary>
        /// Pairs a placeholder name with its allowed values; the list passed in is kept by
        /// reference, not copied.
        /// </summary>
        public class ToolTipValueInfo
        {
            private readonly string mName;
            private readonly List<string> mValues;


            public ToolTipValueInfo(string name, List<string> values)
            {
                mName = name;
                mValues = values;
            }

            public string Name
            {
                get { return mName; }
            }

            public List<string> Values
            {
                get { return mValues; }
            }
        }

        private class ValueInfoComparer : IComparer<ToolTipValueInfo>
        {
            public int Compare(ToolTipValueInfo info1, ToolTipValueInfo info2)
            {
                // Orders by Name using culture-sensitive string.Compare, where a null name sorts
                // before any other. List.Sort is not stable, so entries with equal names may swap
                // order.
                int comparisonResult = string.Compare(info1.Name, info2.Name);
                return comparisonResult;
            }
        }

        #endregion // helper classes
    }
}
