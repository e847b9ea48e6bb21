using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;

namespace Agilent.Infiniium.AppFW.Basics {

    public class InternalSettingsMgr : IInternalSettings {
        public InternalSettingsMgr() { }
        /// <summary>
        /// The constructor is public, so other instances can exist. Only this one is reachable
        /// through I.
        /// </summary>
        static public InternalSettingsMgr I { get { return sInstance; } }

        public List<NameValuePair> ActiveSettings { get { return mActiveSettings; } }

        // Interface method that applets can use to register properties.
        // Various kinds of information are stored off to help us locate the desired
        // Property later when we need to tweak its value.
        public void AddProperty(string publishedName, object owner, string actualName) {
            mAppProperties.Add(new PluginPropertyInfo(publishedName, owner, actualName));
        }

        public bool AnalyzeTimeouts {
            get { return mAnalyzeTimeouts; }
            internal set { mAnalyzeTimeouts = value; }
        }

        public int TraceTestStepFlow {
            get { return mTraceTestStepFlow; }
            internal set { mTraceTestStepFlow = value; }
        }

        public bool ExposeInternalVariables {
            get { return mExposeInternalVariables; }
            internal set { mExposeInternalVariables = value; }
        }

        public bool DisableUserDefinedLimits {
            get { return mDisableUserDefinedLimits; }
            internal set { mDisableUserDefinedLimits = value; }
        }

        public bool NoScope {
            get { return mNoScope; }
            set { mNoScope = value; }
        }

        public bool ForceReleaseLookAndFeel {
            get { return mForceReleaseLookAndFeel; }
            internal set { mForceReleaseLookAndFeel = value; }
        }

        public bool GenerateRemoteInfoDocs {
            get { return mGenerateRemoteInfoDocs; }
            internal set { mGenerateRemoteInfoDocs = value; }
        }

        public bool PrintAllConfigInfo {
            get { return mPrintAllConfigInfo; }
            internal set { mPrintAllConfigInfo = value; }
        }

        public bool InhibitScreenCapture {
            get { return mInhibitScreenCapture; }
            internal set { mInhibitScreenCapture = value; }
        }

        public bool ForceScreenShotTimeout {
            get { return mForceScreenShotTimeout; }
            internal set { mForceScreenShotTimeout = value; }
        }

        readonly string BAD_TYPE = "Bad input parameter: '{0}' cannot be converted to type '{1}'";
        readonly string COMMENT = "#";
        readonly string CONFIG_FILE_NAME = "config.txt";
        readonly string ERROR_CAPTION = "Error in config.txt";
        readonly string ERROR_PREFIX = "Error processing internal setting: ";
        readonly string ERROR_SUFFIX = "\r\n\r\nIgnoring this setting.";

        readonly List<NameValuePair> mActiveSettings = new List<NameValuePair>();

        bool mAnalyzeTimeouts;
        int mTraceTestStepFlow;
        bool mExposeInternalVariables;
        bool mForceReleaseLookAndFeel;
        bool mGenerateRemoteInfoDocs;
        bool mNoScope;
        bool mPrintAllConfigInfo;
        bool mInhibitScreenCapture;
        bool mDisableUserDefinedLimits;
        bool mForceScreenShotTimeout;

        // This holds the collection of properties the apps want to let us know about.
        static readonly List<PluginPropertyInfo> mAppProperties = new List<PluginPropertyInfo>();
        static readonly InternalSettingsMgr sInstance = new InternalSettingsMgr();

        // The code that loads AppSettings and FwSettings would like to group these two
        // items together, which are essentially just strings. Using a C# struct allows
        // the code at runtime to pack up pairs very cheaply and without new-ing up the
        // heavier-weight dictionary class.
        public struct NameValuePair {
            private readonly string mName;
            private readonly string mValue;

            internal NameValuePair(string name, string value) { mName = name; mValue = value; }

            public string Name { get { return mName; } }
            public string Value { get { return mValue; } }
        }

        // Process all FW properties first. This allows application properties to override. That allows
        // us to override published settings that would otherwise be inaccessible.
        public void ProcessFwSettings(string assemblyPath) {
            List<NameValuePair> pairs = mParseInternalSettings(assemblyPath);

            foreach (NameValuePair pair in pairs) {
                string error = string.Empty;
                if (mIsFwProperty(pair.Name)) {
                    PropertyInfo pi = mGetFwPropertyInfo(pair.Name);
                    bool ret = mSetProperty(pi, this, pair.Value, out error);
                    if (!ret) { mReportPropertySetError("FW", error); }
                } else {
                    mReportPropertyDoesNotExist("FW", pair);
                }
            }
        }

        // Call this method to load user/tech settings from config.txt and apply them to the applets as appropriate.
        public void ProcessAppSettings(string assemblyPath) {
            // The file is read again here, so each Process call reflects the file as it is at that
            // moment.
            List<NameValuePair> pairs = mParseInternalSettings(assemblyPath);

            foreach (NameValuePair pair in pairs) {
                string error = string.Empty;

                // Framework names are rejected here, so a plugin that publishes the same name can
                // never be set from the file.
                if (mIsFwProperty(pair.Name)) {
                    mReportPropertySetError("App", "Property name '" + pair.Name + "' is reserved for use by the framework. See the file config_template.txt for a list of all FW settings.");
                    continue;
                }

                if (mIsAppProperty(pair.Name)) {
                    PropertyInfo info = mGetAppPropertyInfo(pair.Name);
                    bool ret = mSetProperty(info, mGetAppPropertyOwner(pair.Name), pair.Value, out error);
                    if (!ret) { mReportPropertySetError("App", error); }
                } else {
                    mReportPropertyDoesNotExist("App", pair);
                }
            }
        }

        void mReportPropertySetError(string ownerName, string errorMessage) {
            string fullString = ERROR_PREFIX + "(" + ownerName + ")\r\n" + errorMessage + ERROR_SUFFIX;
            // Each failing line shows its own modal box and waits for the user before the next
            // line is handled.
            MessageBox.Show(fullString, ERROR_CAPTION);
        }

        void mReportPropertyDoesNotExist(string ownerName, NameValuePair NameValuePair) {
            mReportPropertySetError(ownerName, "Property '" + NameValuePair.Name + "' does not exist. \r\nNote: Property names are case sensitive.");
        }

        List<NameValuePair> mParseInternalSettings(string assemblyPath) {
            // Read every line from the config file and, if it contains a valid INI-like
            // setting, save off the key-value pair for later material application.
            List<NameValuePair> pairs = new List<NameValuePair>();

            string configFile = Path.Combine(assemblyPath, CONFIG_FILE_NAME);
            // A missing config file is not an error. Both Process methods then apply nothing.
            if (!File.Exists(configFile)) { return pairs; }

            StreamReader reader = new StreamReader(configFile);

            while (!reader.EndOfStream) {
                // Tabs become spaces and the line is split on single spaces. "NoScope\ttrue"
                // yields ("NoScope", "true"), but "NoScope  true" yields an empty second token and
                // is dropped. A line with leading whitespace is also dropped, because its first
                // token is empty.
                string line = reader.ReadLine().Replace('\t', ' ');
                string[] tokens = line.Split(' ');

                // Some lines are empty or hold no value, so we have to do an extra comparison
                // before using the second token.
                string token1 = tokens[0].Trim();
                // Only the first two tokens matter. Anything after the value is ignored, so
                // trailing text needs no comment marker.
                if (token1.Length > 0 && !token1.StartsWith(COMMENT) && tokens.Length > 1) {
                    string token2 = tokens[1].Trim();
                    // A value starting with "#" counts as a comment, so the line is skipped.
                    if (token2.Length > 0 && !token2.StartsWith(COMMENT)) {
                        pairs.Add(new NameValuePair(token1, token2));
                    }
                }
            }

            return pairs;
        }

        bool mIsFwProperty(string command) {
            foreach (PropertyInfo info in this.GetType().GetProperties()) {
                // Names match exactly and case-sensitively, as the error text in
                // mReportPropertyDoesNotExist tells the user.
                if (info.Name == command) { return true; }
            }
            return false;
        }

        static bool mIsAppProperty(string command) {
            // Entries whose Property is null never match. When several entries share a published
            // name, the first one registered wins. The owner and PropertyInfo lookups use the same
            // rule, so they stay consistent.
            foreach (PluginPropertyInfo plugin in mAppProperties) {
                if (plugin.Property != null && plugin.PublishedName == command) { return true; }
            }
            return false;
        }

        static Object mGetAppPropertyOwner(string command) {
            foreach (PluginPropertyInfo plugin in mAppProperties) {
                if (plugin.Property != null && plugin.PublishedName == command) { return plugin.Owner; }
            }
            return null;
        }

        PropertyInfo mGetFwPropertyInfo(string command) {
            foreach (PropertyInfo info in this.GetType().GetProperties()) {
                if (info.Name == command) { return info; }
            }
            return null;
        }

        static PropertyInfo mGetAppPropertyInfo(string command) {
            foreach (PluginPropertyInfo plugin in mAppProperties) {
                if (plugin.Property != null && plugin.PublishedName == command) { return plugin.Property; }
            }
            return null;
        }

        // propertyInfo tells us about the actual property we are going to change.
        // propertyOwner refers to the object that actually owns the property.
        // propertyValue is a string representation of the new value of the property.
        // If there was a syntax error, 'errorMessage' will explain what the problem was.
        // The return value indicates whether the property was successfully set.
        bool mSetProperty(PropertyInfo propertyInfo, Object propertyOwner, string propertyValue, out string errorMessage) {
            // Only Int32 and Boolean properties can be set from config.txt. Any other property
            // type fails with the BAD_TYPE message, even when the value text is well formed.
            bool success = true;
            Object newValue = new Object();

            Type type = propertyInfo.PropertyType;
            if (type == typeof(System.Int32)) {
                try {
                    newValue = Int32.Parse(propertyValue);
                } catch (Exception) {
                    success = false;
                }
            } else if (type == typeof(System.Boolean)) {
                try {
                    newValue = Boolean.Parse(propertyValue);
                } catch (Exception) {
                    success = false;
                }
            } else {
                success = false;
            }

            // The type check runs before the CanWrite check. A read-only property given an
            // unparsable value is therefore reported as a bad type, not as read-only.
            if (!success) {
                errorMessage = string.Format(BAD_TYPE, propertyValue, type);
                return false;
            }

            if (!propertyInfo.CanWrite) {
                errorMessage = "Property '" + propertyInfo.Name + "' is read-only.";
                return false;
            }

            propertyInfo.SetValue(propertyOwner, newValue, null);
            // The raw text is recorded only after a successful set, so rejected lines never show
            // up here. Setting the same name twice adds two entries.
            ActiveSettings.Add(new NameValuePair(propertyInfo.Name, propertyValue));
            errorMessage = string.Empty;
            return true;
        }

    }
}
