using System;
using System.Reflection;
using Agilent.Infiniium.AppFW.Basics;
using RalroTra;

namespace TestStepLib
{
    /// <summary>
    /// The configuration variables of the application. Each is kept in Settings under the "_cfg_"
    /// prefix, so it is saved and loaded with the project's settings.
    /// </summary>
    public class Config
    {
        public const string CONFIG_PREFIX = "_cfg_";
        private static readonly Config sInstance = new Config();

        public static Config GetInstance()
        {
            return sInstance;
        }

        /// <summary>The variable's value; empty when it is not set.</summary>
        public string GetVariable(string name)
        {
            return Settings.GetInstance().GetSetting(CONFIG_PREFIX + name);
        }

        /// <summary>A boolean variable ("1.0"/"0.0" or true/false); value is kept when the variable is not set.</summary>
        public void GetVariable(string name, ref bool value)
        {
            string text = GetVariable(name).Trim();
            bool flag;
            double number;
            if (bool.TryParse(text, out flag))
            {
                value = flag;
            }
            else if (double.TryParse(text, out number))
            {
                value = number != 0;
            }
        }

        public void SetVariable(string name, string value)
        {
            Settings.GetInstance().SetSetting(CONFIG_PREFIX + name, value ?? string.Empty);
        }

        public string LongAppName
        {
            get { return mNullIfEmpty(Settings.GetInstance().LongAppName); }
        }

        /// <summary>The version of the application's plug-in, or of the program when there is none.</summary>
        public string AppVersion
        {
            get
            {
                Assembly app = CustomTypes.CustomStepsAssembly ?? Assembly.GetExecutingAssembly();
                return app.GetName().Version.ToString();
            }
        }

        public string IdnString
        {
            get { return mQueryScope("*IDN?"); }
        }

        public string OptString
        {
            get { return mQueryScope("*OPT?"); }
        }

        public string ModelNumber
        {
            get { return mIdn() == null ? null : mIdn().ModelNum; }
        }

        public string SerialNumber
        {
            get { return mIdn() == null ? null : mIdn().SerialNum; }
        }

        public string InfiniiumSWVersion
        {
            get { return mIdn() == null ? null : mIdn().SoftwareVersion; }
        }

        private static InstrumentIdn mIdn()
        {
            string idn = mQueryScope("*IDN?");
            return (idn == null) ? null : new InstrumentIdn(idn);
        }

        private static string mQueryScope(string query)
        {
            if (InternalSettingsMgr.I.NoScope)
            {
                return null;
            }
            try
            {
                return IOManager.I.Scope.Query(query);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string mNullIfEmpty(string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }
    }
}
