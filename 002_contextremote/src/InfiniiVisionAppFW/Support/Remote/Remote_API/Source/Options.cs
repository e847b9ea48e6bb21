using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Class that encapsulates all of the connect options.
    /// </summary>
    [Serializable()]
    public class ConnectOptions
    {
        private string mInstrumentName = "scope";
        private string mInstrumentAddress = "lan[localhost]:inst0";

        /// <summary>
        /// (Optional) Gets/sets instrument name to use or create for auto-connection; detailed format please see Agilent 
        /// Infiniium Programmer'sReference Help.
        /// </summary>
        public string InstrumentName
        {
            get { return mInstrumentName; }
            set { mInstrumentName = value; }
        }

        /// <summary>
        /// (Optional) Gets/sets instrument address to use or create for auto-connection; detailed format please see Agilent 
        /// Infiniium Programmer'sReference Help.
        /// </summary>
        public string InstrumentAddress
        {
            get { return mInstrumentAddress; }
            set { mInstrumentAddress = value; }
        }

        /// <summary>
        /// Parses a string containing ArslKeywords with property values and returns a fully populated options object of this type.
        /// </summary>
        /// <param name="propertyValuePairs">String; a list of property assignments.  For example:
        /// "Parameter1 = Value1;Parameter2 = Value2"</param>
        /// <returns></returns>
        [Browsable(false)]
        public static ConnectOptions Parse(string propertyValuePairs)
        {
            ConnectOptions options = new ConnectOptions();
            RemoteAteUtilities.ParseAndSetProperties(propertyValuePairs, options);
            return options;
        }

        /// <summary>
        /// Prints the options object.
        /// </summary>
        /// <returns>String; a human-readable string that will populate an object of this type using the Parse method.</returns>
        public override string ToString()
        {
            string str = string.Empty;

            str += "InstrumentName=" + this.InstrumentName;
            str += ";InstrumentAddress=" + this.InstrumentAddress;

            return str;
        }

        /// <summary>
        /// Examples of how to set this object using ExecuteArsl().
        /// </summary>
        [Browsable(false)]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("InstrumentName = <name>;InstrumentAddress = <address>");
                list.Add(example);

                return list;
            }
        }

        /// <summary>
        /// Examples of how to set this object using C#.
        /// </summary>
        [Browsable(false)]
        public static List<List<string>> CSharpFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("ConnectOptions obj");
                example.Add("obj.InstrumentName = <name>");
                example.Add("obj.InstrumentAddress = <address>");
                list.Add(example);

                return list;
            }
        }
    } // ConnectOptions class

    /// <summary>
    /// Class that encapsulates all of the run options.
    /// </summary>
    [Serializable()]
    public class RunOptions
    {
        private bool mInvertScopeDisplay = false;
        private AutoRecoveryType mAutoRecoverySave;
        private bool mStopRunIfTestAborts = false;

        /// <summary>
        /// (Optional) Boolean flag: true if the colors for the scope traces and
        /// screen should be inverted.
        /// </summary>
        public bool InvertScopeDisplay
        {
            get { return mInvertScopeDisplay; }
            set { mInvertScopeDisplay = value; }
        }

        /// <summary>
        /// (Optional) Gets/sets the auto recovery frequency (each test, each run or off).
        /// </summary>
        public AutoRecoveryType AutoRecoverySave
        {
            get { return mAutoRecoverySave; }
            set { mAutoRecoverySave = value; }
        }

        /// <summary>
        /// (Optional) Boolean flag: true if the run should stop on test failures.
        /// </summary>
        public bool StopRunIfTestAborts
        {
            get { return mStopRunIfTestAborts; }
            set { mStopRunIfTestAborts = value; }
        }

        /// <summary>
        /// Parses a string containing ArslKeywords with property values and returns a fully populated options object of this type.
        /// </summary>
        /// <param name="propertyValuePairs">String; a list of property assignments.  For example:
        /// "Parameter1 = Value1;Parameter2 = Value2"</param>
        /// <returns></returns>
        [Browsable(false)]
        public static RunOptions Parse(string propertyValuePairs)
        {
            RunOptions options = new RunOptions();
            RemoteAteUtilities.ParseAndSetProperties(propertyValuePairs, options);
            return options;
        }

        /// <summary>
        /// Prints the options object.
        /// </summary>
        /// <returns>String; a human-readable string that will populate an object of this type using the Parse method.</returns>
        public override string ToString()
        {
            string str = string.Empty;

            str += "InvertScopeDisplay=" + this.InvertScopeDisplay;
            str += ";AutoRecoverySave=" + AutoRecoverySave;
            str += ";StopRunIfTestAborts=" + this.StopRunIfTestAborts;

            return str;
        }

        /// <summary>
        /// Examples of how to set this object using ExecuteArsl().
        /// </summary>
        [Browsable(false)]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("InvertScopeDisplay = <boolean>;AutoRecoverySave = <autosave>;StopRunIfTestAborts = <boolean>");
                list.Add(example);

                return list;
            }
        }

        /// <summary>
        /// Examples of how to set this object using C#.
        /// </summary>
        [Browsable(false)]
        public static List<List<string>> CSharpFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("RunOptions obj");
                example.Add("obj.InvertScopeDisplay = <boolean>");
                example.Add("obj.AutoRecoverySave = AutoRecoveryType.<autosave>");
                example.Add("obj.StopRunIfTestAborts = <boolean>");
                list.Add(example);

                return list;
            }
        }
    } // RunOptions class

    /// <summary>
    /// Class that encapsulates the options available for sending scpi items without optional results.
    /// </summary>
    [Serializable()]
    public class SendScpiItemOptions
    {
        private string mInstrument = "scope";
        private long mTimeout = 20000;

        /// <summary>
        /// Name of the instrument to communicate with; the default name is “scope”.  This name can be shown in the detailed log 
        /// window (ctrl+t) as well as in the Agilent Infiniium Programmer's Reference Help.
        /// </summary>
        public string Instrument
        {
            get { return mInstrument; }
            set { mInstrument = value; }
        }

        /// <summary>
        /// The amount of time the application should wait in milliseconds for the instrument to respond to an SCPI 
        /// command before an exception is thrown or StatusCallback is triggered.  The default timeout is 20 seconds (20000 ms).
        /// </summary>
        public long Timeout
        {
            get { return mTimeout; }
            set { mTimeout = value; }
        }
    } // SendScpiItemOptions class
        
    /// <summary>
    /// Class that encapsulates the options available for sending scpi commands.
    /// </summary>
    [Serializable()]
    public class SendScpiCommandOptions : SendScpiItemOptions
    {
        private string mCommand;

        /// <summary>
        /// The SCPI command string sent to the instrument specified by the Instrument property.
        /// </summary>
        public string Command
        {
            get { return mCommand; }
            set { mCommand = value; }
        }

        /// <summary>
        /// Parses a string containing ArslKeywords with property values and returns a fully populated options object of this type.
        /// </summary>
        /// <param name="propertyValuePairs">String; a list of property assignments.  For example:
        /// "Parameter1 = Value1;Parameter2 = Value2"</param>
        /// <returns></returns>
        [Browsable(false)]
        public static SendScpiCommandOptions Parse(string propertyValuePairs)
        {
            SendScpiCommandOptions options = new SendScpiCommandOptions();
            RemoteAteUtilities.ParseAndSetProperties(propertyValuePairs, options);
            return options;
        }
    } // SendScpiCommandOptions class

    /// <summary>
    /// Class that encapsulates the options available for sending scpi queries.
    /// </summary>
    [Serializable()]
    public class SendScpiQueryOptions : SendScpiItemOptions
    {
        private string mQuery;

        /// <summary>
        /// The SCPI query string sent to the instrument specified by the Instrument property.
        /// </summary>
        public string Query
        {
            get { return mQuery; }
            set { mQuery = value; }
        }

        /// <summary>
        /// Parses a string containing ArslKeywords with property values and returns a fully populated options object of this type.
        /// </summary>
        /// <param name="propertyValuePairs">String; a list of property assignments.  For example:
        /// "Parameter1 = Value1;Parameter2 = Value2"</param>
        /// <returns></returns>
        [Browsable(false)]
        public static SendScpiQueryOptions Parse(string propertyValuePairs)
        {
            SendScpiQueryOptions options = new SendScpiQueryOptions();
            RemoteAteUtilities.ParseAndSetProperties(propertyValuePairs, options);
            return options;
        }
    } // SendScpiQueryOptions class
    
    /// <summary>
    /// Class that encapsulates the open and merge project options.
    /// </summary>
    [Serializable()]
    public class OpenProjectOptions
    {
        private string mFullPathName = string.Empty;
        private bool mDiscardUnsaved = false;
        private bool mUseSavedTestSelection = true;

        /// <summary>
        /// Full path name of the app-specific project file.
        /// </summary>
        public string FullPath
        {
            get { return mFullPathName; }
            set { mFullPathName = value; }
        }

        /// <summary>
        /// (Optional) If true, the app will discard unsaved changes without notifying user if the current project is
        /// dirty.  If false, Remote Interface will return an error if the current project is dirty.  The semantics are
        /// different for different apps - see app specific help for details.
        /// </summary>
        public bool DiscardUnsaved
        {
            get { return mDiscardUnsaved; }
            set { mDiscardUnsaved = value; }
        }

        /// <summary>
        /// (Optional) If true (default), the previously selected tests will be loaded.  If false, the default test selection
        /// from the saved project will be used.
        ///
        /// This setting is visible to the user on the merge project dialog and controls the state of the checkbox.
        /// </summary>
        public bool UseSavedTestSelection
        {
            get { return mUseSavedTestSelection; }
            set { mUseSavedTestSelection = value; }
        }

        /// <summary>
        /// Parses a string definition and return an OpenProjectOptions object of this type.
        /// </summary>
        /// <param name="definition">String; a definition with property assignments.  For example:
        /// "Parameter1 = Value1;Parameter2 = Value2"</param>
        /// <returns></returns>
        [Browsable(false)]
        public static OpenProjectOptions Parse(string definition)
        {
            OpenProjectOptions options = new OpenProjectOptions();
            RemoteAteUtilities.ParseAndSetProperties(definition, options);
            return options;
        }

        /// <summary>
        /// Prints the options object.
        /// </summary>
        /// <returns>String; a human-readable string that will populate an object of this type using the Parse method.</returns>
        public override string ToString()
        {
            string str = string.Empty;

            str += "FullPath=" + FullPath;
            str += ";DiscardUnsaved=" + DiscardUnsaved;
            str += ";UseSavedTestSelection=" + UseSavedTestSelection;

            return str;
        }

        /// <summary>
        /// Examples of how to set these options using ArslRemote.
        /// </summary>
        [Browsable(false)]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("FullPath = <full path>;DiscardUnsaved = <boolean>");
                list.Add(example);

                example = new List<string>();
                example.Add("FullPath = <full path>;UseSavedTestSelection = <boolean>");
                list.Add(example);

                return list;
            }
        }

        /// <summary>
        /// Examples of how to set these options using C#.
        /// </summary>
        [Browsable(false)]
        public static List<List<string>> CSharpFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("OpenProjectOptions obj");
                example.Add("obj.DiscardUnsaved = <boolean>");
                example.Add("obj.UseSavedTestSelection = <boolean>");
                list.Add(example);

                return list;
            }
        }
    } // OpenProjectOptions class

    /// <summary>
    /// Identifies a limit set by its type ("official", or "user-defined") and name.
    ///
    /// Used when getting a list of the limit sets.
    /// </summary>
    [Serializable()]
    public class LimitSetInfo
    {
        private LimitSetType mType = LimitSetType.Official;
        private string mName = string.Empty;

        /// <summary>
        /// Creates an empty LimitSetInfo object.
        /// </summary>
        public LimitSetInfo()
        {
        } // ctor

        /// <summary>
        /// Copy ctor.
        /// </summary>
        /// <param name="rhs">LimitSetInfo; Object to copy.</param>
        public LimitSetInfo(LimitSetInfo rhs)
        {
            mType = rhs.Type;
            mName = rhs.Name;
        } // ctor

        /// <summary>
        /// (Optional) Type of limit(s) - Official or UserDefined.
        /// </summary>
        public LimitSetType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        /// <summary>
        /// (Optional) Name of the limit set.
        /// </summary>
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// Parses a string definition and return a LimitSetInfo object of this type.
        /// </summary>
        /// <param name="definition">String; a definition with property assignments.  For example:
        /// "Parameter1 = Value1;Parameter2 = Value2"</param>
        /// <returns></returns>
        [Browsable(false)]
        public static LimitSetInfo Parse(string definition)
        {
            LimitSetInfo options = new LimitSetInfo();
            RemoteAteUtilities.ParseAndSetProperties(definition, options);
            return options;
        }

        /// <summary>
        /// Prints the options object.
        /// </summary>
        /// <returns>String; a human-readable string that will populate an object of this type using the Parse method.</returns>
        public override string ToString()
        {
            string str = string.Empty;

            str += "Type=" + Type;
            str += ";Name=" + Name;

            return str;
        }

        /// <summary>
        /// Examples of how to set this object using ExecuteArsl().
        /// </summary>
        [Browsable(false)]
        public static List<List<string>> ArslFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("Name = <name>");
                list.Add(example);
            
                return list;
            }
        }

        /// <summary>
        /// Examples of how to set this object using C#.
        /// </summary>
        [Browsable(false)]
        public static List<List<string>> CSharpFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("LimitSetInfo obj");
                example.Add("obj.Name = <name>");
                list.Add(example);
            
                return list;
            }
        }
    } // LimitSetInfo class

    /// <summary>
    /// Class that encapsulates the limit set activation options.
    /// </summary>
    [Serializable()]
    public class ActivateLimitSetOptions : LimitSetInfo
    {
        private string mPath = string.Empty;
        private bool mDeleteConflictingResults = false;

        /// <summary>
        /// Creates a default option object for activating limit sets.
        /// </summary>
        public ActivateLimitSetOptions()
        {
        } // ctor

        /// <summary>
        /// Creates an option object from a LimitSetInfo object.  LimitSetInfo contains similar
        /// information to this object - type and name - which can be obtained using the
        /// GetLimitSetInfo method, and then used to activate limit sets.
        /// </summary>
        /// <param name="info">LimitSetInfo; Instance to initialize this object with.</param>
        public ActivateLimitSetOptions(LimitSetInfo info)
            : base(info)
        {
        } // ctor

        /// <summary>
        /// The full path to the user-defined limit set to activate.
        /// </summary>
        public string Path
        {
            get { return mPath; }
            set { mPath = value; }
        }

        /// <summary>
        /// (Optional) Sets instructions on how to load conflicting results.  If false, auto merge will be canceled
        /// if conflicts are encountered); if true, any conflicts will be loaded regardless.
        /// </summary>
        public bool DeleteConflictingResults
        {
            get { return mDeleteConflictingResults; }
            set { mDeleteConflictingResults = value; }
        }

        /// <summary>
        /// Parses a string definition and return a ActivateLimitSetOptions object of this type.
        /// </summary>
        /// <param name="definition">String; a definition with property assignments.  For example:
        /// "Parameter1 = Value1;Parameter2 = Value2"</param>
        /// <returns></returns>
        [Browsable(false)]
        public static new ActivateLimitSetOptions Parse(string definition)
        {
            ActivateLimitSetOptions options = new ActivateLimitSetOptions();
            RemoteAteUtilities.ParseAndSetProperties(definition, options);
            return options;
        }

        /// <summary>
        /// Prints the options object.
        /// </summary>
        /// <returns>String; a human-readable string that will populate an object of this type using the Parse method.</returns>
        public override string ToString()
        {
            string str = string.Empty;

            str += "Type=" + Type;
            str += ";Name=" + Name;
            str += ";Path=" + Path;

            return str;
        }

        /// <summary>
        /// Examples of how to set this object using ExecuteArsl().
        /// </summary>
        [Browsable(false)]
        public static new List<List<string>> ArslFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("Type = Official;Name = <name>;DeleteConflictingResults = <boolean>");
                list.Add(example);

                example = new List<string>();
                example.Add("Type = UserDefined;Path = <path>");
                list.Add(example);

                return list;
            }
        }

        /// <summary>
        /// Examples of how to set this object using C#.
        /// </summary>
        [Browsable(false)]
        public static new List<List<string>> CSharpFormatExamples
        {
            get
            {
                List<List<string>> list = new List<List<string>>();

                List<string> example = new List<string>();
                example.Add("ActivateLimitSetOptions obj");
                example.Add("obj.Type = LimitSetType.Official");
                example.Add("obj.Name = <name>");
                example.Add("obj.DeleteConflictingResults = <boolean>");
                list.Add(example);

                example = new List<string>();
                example.Add("ActivateLimitSetOptions obj");
                example.Add("obj.Type = LimitSetType.UserDefined");
                example.Add("obj.Path = <path>");
                list.Add(example);

                return list;
            }
        }
    } // ActivateLimitSetOptions class
} // Agilent.Infiniium.AppFW.Remote namespace
