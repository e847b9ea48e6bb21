/*
 * Finds plug-in types by reflection and keeps them in static registries: test step subclasses,
 * custom app controls, one custom device description type, and event sink instances.
 * LoadSatelliteAssemblies empties the registries and then fills them in a fixed order: first the
 * library's own assembly, then the support-files directory (event sinks only), then every DLL in
 * the install directory. An exported type marked with ATEApplicationAttribute in an
 * install-directory DLL sets AppNamespace and CustomStepsAssembly. ConfigureAppRemoteInterface
 * reads CustomStepsAssembly, so it needs a prior LoadSatelliteAssemblies call that found such a
 * type.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using RalroTra;
using TestStepLib.Objects;
using TestStepLib.Steps;

namespace TestStepLib
{
    /// <summary>
    /// All state is static and shared by the whole process, so every caller sees the result of the
    /// most recent LoadSatelliteAssemblies call.
    /// </summary>
    public class CustomTypes
    {
        //    List of all test steps types (extra steps) that are in clients installed dll's
        private static ArrayList sExtraStepTypes = new ArrayList();
        private static ArrayList sCustomControls = new ArrayList();
        /// <summary>
        /// Namespace of the ATEApplicationAttribute-marked type; it is set at the same time as
        /// msCustomStepsAssembly.
        /// </summary>
        private static string sAppNamespace;
        /// <summary>
        /// Stays null unless an install-directory DLL exports a type marked with
        /// ATEApplicationAttribute; if several DLLs do, the last one scanned wins.
        /// </summary>
        private static Assembly msCustomStepsAssembly = null;
        /// <summary>
        /// Holds live instances, one for each sink type found, created from both the support-files
        /// directory and the install directory.
        /// </summary>
        private static ArrayList mAppEventSinks = new ArrayList();

        //    Not all apps will need to extend or support the device description.  
        private static Type sCustomDeviceDescriptionType;

        public static string AppNamespace
        {
            get { return sAppNamespace; }
        }

        public static Assembly CustomStepsAssembly
        {
            get { return msCustomStepsAssembly; }
        }

        public static Type[] TypeArray
        {
            get
            {
                // ArrayList.ToArray builds a new array on every read, so a caller that changes the
                // array does not change the registry.
                var A = (Type[])sExtraStepTypes.ToArray(typeof(Type));
                return A;
            }
        }

        public static Type[] CustomControls
        {
            get
            {
                var A = (Type[]) sCustomControls.ToArray(typeof (Type));
                return A;
            }
        }

        public static AppEventSink[] AppEventSinks
        {
            get
            {
                // Returns null rather than an empty array when no sinks were found, so callers
                // must check for null.
                if (mAppEventSinks.Count == 0)
                {
                    return null;
                }
                return (AppEventSink[]) mAppEventSinks.ToArray(typeof (AppEventSink));
            }
        }

        public static Type CustomDeviceDescriptionType
        {
            get { return sCustomDeviceDescriptionType; }
        }

        /// <summary>
        /// The else-if chain puts each type into the first category it matches only. IsSubclassOf
        /// is false for the base types themselves, so TestStep and the other bases are never
        /// registered. A later device description type replaces an earlier one. Sinks are built
        /// with Activator.CreateInstance, which needs a public parameterless constructor.
        /// </summary>
        private static void mLoadAssembly(Assembly A)
        {
            Type[] types = A.GetTypes();

            foreach (Type type in types)
            {
                if (type.IsSubclassOf(typeof(TestStep)))
                {
                    sExtraStepTypes.Add(type);
                }
                else if (type.IsSubclassOf(typeof(CustomDeviceDescription)))
                {
                    sCustomDeviceDescriptionType = type;
                }
                else if (type.IsSubclassOf(typeof(CustomAppControl)))
                {
                    sCustomControls.Add(type);
                }
                else if (type.IsSubclassOf(typeof(AppEventSink)))
                {
                    object appEventSink = Activator.CreateInstance(type);
                    mAppEventSinks.Add(appEventSink);
                }                            
            }
        }

        /// <summary>
        /// This is a reflection object that will go through all the files in the install directory and
        /// locate which libaries are compatable with this application.
        /// Also, go through the support-files plug-ins for the app.
        /// </summary>
        public static void LoadSatelliteAssemblies(string supportFilesDir)
        {
            // Clearing first makes a repeated call rebuild the registries instead of appending
            // duplicates.
            sExtraStepTypes.Clear();
            mAppEventSinks.Clear();
            sCustomControls.Clear();
            sCustomDeviceDescriptionType = null;

            string installDir = Settings.GetInstance().ProgramFilesAppDir;

            // Load Assembly for TestStepLib ourselves.....
            var A = Assembly.GetAssembly(typeof(TestStep));
            if (A != null)
                mLoadAssembly(A);
            else
                AppDebug.Trace("TestStepLib.dll not loaded properly!");

            //
            // load support-files first, else the satellite location may be hooked up for event sinks
            //
            mLoadSupportAssemblies(supportFilesDir);

            //
            // Other App Event Sinks.....
            //
            if (Directory.Exists(installDir))
            {
                //Search the installation directory for CustomAssembly.
                string[] customAssemblies = Directory.GetFiles(installDir, "*.dll");
                // A file that is not a managed assembly raises BadImageFormatException and is
                // skipped. Any other load failure propagates to the caller.
                foreach (string customAssembly in customAssemblies)
                {
                    try
                    {
                        A = Assembly.LoadFrom(customAssembly);
                    }
                    catch (BadImageFormatException)
                    {
                        AppDebug.Trace("Skipping non-managed dll " + customAssembly);
                        continue;
                    }
                    if (A == null)
                        continue;

                    mLoadAssembly(A);

                    // Only public exported types are checked for the attribute, although
                    // mLoadAssembly has already registered all types, public or not.
                    Type[] types = A.GetExportedTypes();
                    foreach (Type type in types)
                    {
                        object[] attributes = type.GetCustomAttributes(typeof(ATEApplicationAttribute), false);
                        if (attributes.Length > 0)
                        {
                            sAppNamespace = type.Namespace;
                            msCustomStepsAssembly = A;
                        }
                    }
                }
            }
            else
            {
                AppDebug.Trace("No custom assembly directory found at " + installDir);
            }
        }

        /// <summary>
        /// Does nothing for a null, empty or missing directory. From these DLLs only event sinks
        /// are taken. No exception is caught here, so a DLL that fails to load ends the whole
        /// LoadSatelliteAssemblies call.
        /// </summary>
        private static void mLoadSupportAssemblies(string supportFilesDir)
        {
            if (!string.IsNullOrEmpty(supportFilesDir))
            {
                if (Directory.Exists(supportFilesDir))
                {
                    string[] assemblies = Directory.GetFiles(supportFilesDir, "*.dll");
                    foreach (string assembly in assemblies)
                    {
                        Assembly A = Assembly.LoadFrom(assembly);
                        Type[] types = A.GetTypes();
                        foreach (Type type in types)
                        {
                            if (type.IsSubclassOf(typeof (AppEventSink)))
                            {
                                object appEventSink = Activator.CreateInstance(type);
                                mAppEventSinks.Add(appEventSink);
                            }
                        }
                    }
                }
            }
        }

        public static void ConfigureAppRemoteInterface()
        {
            string installDir = Settings.GetInstance().ProgramFilesAppDir;
            string consoleAppFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // This is a case-sensitive substring test: the branch runs whenever the executing
            // assembly's folder appears anywhere inside the install path.
            if (installDir.Contains(consoleAppFolder))  // satellite path
            {
                // configure static remoting data for domain...since we're in a separate appdomain (for satellite).    
                string gst = msCustomStepsAssembly.Location;
                // The remoting config is expected beside the custom steps assembly, named as its
                // full file path plus ".config". If msCustomStepsAssembly is still null here, the
                // line before this throws.
                string configFileName = gst + ".config";
                if (File.Exists(configFileName))
                {
                    RemotingConfiguration.Configure(configFileName,false);
                }
            }
        }
    }
}
