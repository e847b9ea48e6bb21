using System;
using System.Xml.Serialization;
using RalroTra;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Runs the *RST command
    /// </summary>
    public class DefaultScopeStep : TestStep
    {
        #region type enum
        /// <summary> Default Type enum </summary>
        public enum DefaultType
        {
            /// <summary> LightWeight Default  </summary>
            LIGHTWEIGHT_DEFAULT,
            /// <summary> Factory Default</summary>
            FACTORY_DEFAULT
        };
        #endregion

        /// <summary> defaults the scope.  </summary>
        private DefaultType type;

        /// <summary> type of default to perform.  </summary>
        [XmlAttribute("type")]
        public DefaultType ScopeDefaultType
        {
            get { return type; }
            set { type = value; }
        }

        public bool DoPreset = true;

        /// <summary>
        /// Empty constructor needed by xml serializer
        /// </summary>
        public DefaultScopeStep()
        {
        }

        /// <summary> performs the step.  </summary>
        /// <returns> True:The Test Passed False: The Test Failed + </returns>
        public override bool ImplementPerformStep()
        {
            bool retVal = false;
            try
            {
                // The `as` cast yields null for a non-Sicl connection. The later call then throws,
                // the catch below handles it, and the step fails.
                Sicl scope = IOManager.I.GetConnection() as Sicl;

                FireStatusChanged("Defaulting Scope.  Please Wait...", "Defaulting Scope...", this.mStatusInfo);

                if (type == DefaultType.FACTORY_DEFAULT)
                {
                    scope.Output("*RST");
                }
                else if (type == DefaultType.LIGHTWEIGHT_DEFAULT)
                {
                    // ScopeDefaultIncludesPreset is shared static state. It is switched to
                    // DoPreset only around this one call and then put back.
                    bool oldDefaults = Utils.ScopeDefaultIncludesPreset;
                    Utils.ScopeDefaultIncludesPreset = DoPreset;
                    Utils.DoScopeLightweightDefault(scope);
                    Utils.ScopeDefaultIncludesPreset = oldDefaults;
                }
                else
                {
                    throw new Exception("this type of default not implemented!\n");
                }

                // Reached only when the command was sent without an exception. A timeout or any
                // other error leaves the result false.
                retVal = true;
            }
            catch (Sicl.DigTimeoutException)
            {
                // DigTimeoutExceptions happen on occasions, so don't worry about it
            }
            catch (Exception e)
            {
                // Any failure other than a timeout is reported, and the step returns false.
                AppDebug.DoException(e, "Error Performing Action on the scope");
            }
            return retVal;
        }
    }
}
