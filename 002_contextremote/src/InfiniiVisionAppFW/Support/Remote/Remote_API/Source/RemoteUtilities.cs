using System;
using System.ComponentModel;
using System.Reflection;
using System.Net;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.Threading;
using Agilent.Infiniium.AppFW.Remote.Advanced;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using Microsoft.Win32;

namespace Agilent.Infiniium.AppFW.Remote
{
    public static class RemoteAteUtilities
    {
        /// <summary>
        /// The registry key for all Infiniium apps
        /// </summary>
        [Browsable(false)]
        public const string InfiniiumAppsKey = @"SOFTWARE\Agilent\Infinium\Apps";

        [Browsable(false)]
        public const string RemoteInterfacePortKeyValue = "RemoteInterfacePort";

        private const int MinimumPortNumber = 49152;
        private const int MaximumPortNumber = 65535;

        /// <summary>
        /// Gets the IRemote interface for the given IP address targeting the alternate port number if necessary.
        /// </summary>
        /// <param name="ipAddress">String; the network (IP) address of the target</param>
        /// <returns>IRemoteAte</returns>
        [ActivatorMethod]
        public static IRemoteAte GetRemoteAte(string ipAddress)
        {
            // gets use the default port options
            GetRemoteAteOptions options = new GetRemoteAteOptions();
            options.IpAddress = ipAddress;
            options.UseCustomPort = false;

            return GetRemoteAteCustom(options);
        } // GetRemoteAte

        /// <summary>
        /// Gets the IRemote interface for the given IP address targeting the alternate port number if necessary.
        /// </summary>
        /// <param name="options">GetRemoteAteOptions; specifies how to establish the remote connection with the target app</param>
        /// <returns>IRemoteAte</returns>
        [ActivatorMethod]
        public static IRemoteAte GetRemoteAteCustom(GetRemoteAteOptions options)
        {            
            // returned value
            IRemoteAte remoteAte = null;

            // set once the target app reports that it has launched
            bool isLaunched = false;
            DateTime startTime = System.DateTime.Now;
            while (isLaunched == false)
            {
                try
                {
                    // if first time though...
                    if (remoteAte == null)
                    {
                        // if we are using a custom user port
                        if (options.UseCustomPort)
                        {
                            remoteAte = mGetRemoteAteUserPort(options.IpAddress);
                        }
                        else
                        {
                            remoteAte = mGetRemoteAteStandardPorts(options.IpAddress);
                        }
                    } // if
                    else
                    {
                        // older scopes (previous to Scope 6.0 - GQP) will crash if you invoke IRemoteAte.ExecuteArsl
                        // while the app is still initially launching - so just assume it's done by this point.
                        Version version = remoteAte.RemoteInterfaceVersion;

                        // Introduced in Scope 6.0 = Protocol v1.60
                        if ((version.Major == 1) && (version.Minor < 60))
                        {
                            isLaunched = true;
                        }
                        else
                        {
                            string response = remoteAte.ExecuteArsl("Launched?");
                            isLaunched = bool.Parse(response);
                        }
                    }

                    // enforce timeout
                    TimeSpan testDuration = System.DateTime.Now - startTime;
                    if (testDuration.TotalSeconds > options.TimeoutInSeconds)
                    {
                        throw new RemoteException("The target application took too long to launch...aborted connection.");
                    }
                }
                catch
                {
                    Thread.Sleep(2000);  // wait 2 seconds

                    if ((System.DateTime.Now - startTime).TotalSeconds > options.TimeoutInSeconds)
                    {
                        throw;    // re-throw the exception
                    } // if
                }
            } // while

            return remoteAte;
        } // GetRemoteAteCustom

       /// <summary>
       /// Creates an event sink from an existing proxy object.
       /// </summary>
       /// <param name="ateServer">The proxy object to use.</param>
       /// <param name="owner">The form that owns the message boxes and file dialogs.</param>
       /// <param name="ipAddress">The ip address of the target application.</param>
       /// <param name="applicationDirectory">Explicitly sets the application directory to be used
       /// when opening files.</param>
       /// <returns>An event sink to receive events from the target application.</returns>
       [Browsable(false)]
        public static AteEventSink CreateAteEventSink(IRemoteAte ateServer, Form owner, string ipAddress, string applicationDirectory)
        {
            return new AteEventSink(ateServer, owner, ipAddress, applicationDirectory);
        } // CreateAteEventSink

        /// <summary>
        /// Creates an event sink from an existing proxy object.  The application directory to be used
        /// when opening files will be obtained from the target application.
        /// </summary>
        /// <param name="ateServer">The proxy object to use.</param>
        /// <param name="owner">The form that owns the message boxes and file dialogs.</param>
        /// <param name="ipAddress">The ip address of the target application.</param>
        /// <returns>An event sink to receive events from the target application.</returns>
        [EventSinkFactoryMethod]
        public static AteEventSink CreateAteEventSink(IRemoteAte ateServer, Form owner, string ipAddress)
        {
            return new AteEventSink(ateServer, owner, ipAddress);
        } // CreateAteEventSink

        /// <summary>
        /// Outputs the IP address.
        /// </summary>
        /// <returns>String; the IP address.</returns>
        [Browsable(false)]
        public static string GetIpAddress()
        {
            IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());

            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append(Dns.GetHostName() + ": ");

            IPAddress[] addresses = ipHostEntry.AddressList;
            for (int i = 0; i < addresses.Length; i++)
            {
                if (i > 0)
                {
                    buffer.Append(";");
                } // if
                buffer.Append(addresses[i]);
            } // for

            return buffer.ToString();
        } // GetIpAddress

        /// <summary>
        /// Converts a parameter from one type to another.
        /// </summary>
        /// <param name="parameter">The parameter to convert.</param>
        /// <param name="parameterType">The type to which the parameter should be converted.</param>
        /// <returns>The parameter casted to its CLR type.</returns>
        [Browsable(false)]
		public static object ConvertParameter(object parameter, Type parameterType)
		{
            if (parameterType == typeof(string))
			{
                return parameter;
			} // if
            else if (parameterType.IsEnum)
            {
                return Enum.Parse(parameterType, parameter.ToString(), true);
            }
            else if (parameterType == typeof(int[]))
            {
                string[] splitString = parameter.ToString().Split(',');
                int[] intArray = new int[splitString.Length];
                for(int i = 0; i < splitString.Length; i++)
                {
                    intArray[i] = int.Parse(splitString[i]);
                }
                return intArray;
            }
            else if (parameterType == typeof(string[]))
            {
                string[] splitString = parameter.ToString().Split(',');
                for (int i = 0; i < splitString.Length; i++)
                {
                    splitString[i] = splitString[i].Trim();
                }
                return splitString;
            }
            // get the type of the parameter
            else
            {
                Type typ = parameterType.UnderlyingSystemType;

                // Get the parse method associated with the parameter
                MethodInfo parseMethodInfo = typ.GetMethod("Parse", new Type[] { typeof(string) });
                if(parseMethodInfo == null)
                {
                    throw new ArgumentException("App-defined type: " + parameterType + " is missing the method: public static " + parameterType + " Parse(string)");
                }
                return parseMethodInfo.Invoke(parameterType,new object[] {parameter});
            }
		} // ConvertParameter

        /// <summary>
        /// Modifies properties in the ConnectionOptions object.  It will run through all of the property 
        /// tags (;) and call the appropriate property setters with their values.
        /// </summary>
        /// <param name="propertyActions">The string representing the properties to modify.</param>
        /// <param name="objectToModify">The object that has properties to modify.</param>
        [Browsable(false)]
        public static void ParseAndSetProperties(string propertyActions, Object objectToModify)
        {
            // split into ; seperated property actions
            string[] properties = propertyActions.Split(';');
            // go through each property
            foreach (string property in properties)
            {
                // ignore empty ones (ex. if name setting ends with ';')
                if (!string.IsNullOrEmpty(property.Trim()))
                {
                    // get the property name and parse the value
                    string[] propertyParameters = property.Split('=');
                    // create an array to hold the number of parameters needed
                    Object[] propertyValueAndType = new Object[1];
                    // set found property to false
                    bool foundProperty = false;
                    // get each property of the ConnectionOptions object
                    foreach (PropertyInfo info in objectToModify.GetType().GetProperties())
                    {
                        // see if the property name matches.  
                        if(info.Name.ToLower().Equals(propertyParameters[0].Trim().ToLower()))
                        {
                            // convert the value to the appropiate type
                            propertyValueAndType[0] = RemoteAteUtilities.ConvertParameter(propertyParameters[1].Trim(), info.PropertyType);
                            // set the value
                            info.SetValue(objectToModify, propertyValueAndType[0], null);
                            // set found property to true
                            foundProperty = true;
                        } // if
                    } // foreach
                    // if a property wasn't found, throw an argument exception
                    if (!foundProperty)
                    {
                        throw new ArgumentException(propertyParameters[0]+" is not a "+objectToModify.GetType()+" property.");
                    }
                } // if
            } // foreach
        } // ParseAndSetProperties

        [Browsable(false)]
        public static string GetUserPort(RegistryKey localMachineKey)
        {
            RegistryKey appsKey = null;

            try
            {           
                appsKey = localMachineKey.OpenSubKey(RemoteAteUtilities.InfiniiumAppsKey);

                // key simply does not exist
                if (appsKey == null)
                {
                    return string.Empty;
                }

                object value = appsKey.GetValue(RemoteAteUtilities.RemoteInterfacePortKeyValue);

                // never set
                if (value == null)
                {
                    return string.Empty;
                }

                // not a valid type
                string strPort = value.ToString();
                if (string.IsNullOrEmpty(strPort))
                {
                    return string.Empty;
                }

                return strPort;
            }
            finally
            {
                // please close your keys
                if (appsKey != null)
                {
                    appsKey.Close();
                }
            } // finally
        } // GetUserPort

        [Browsable(false)]
        public static bool ValidatePortNumber(string portText)
        {
            int port;
            bool isIntParsed = int.TryParse(portText, out port);
            if (!isIntParsed)
            {
                return false;
            }

            bool isPortValid = RemoteAteUtilities.ValidatePortNumber(port);
            return isPortValid;
        } // ValidatePortNumber

        [Browsable(false)]
        public static bool ValidatePortNumber(int portNumber)
        {
            // special case - standard port is not legal in the normal range
            if (portNumber == 9944)
            {
                return true;
            } // if

            if (portNumber < MinimumPortNumber || portNumber > MaximumPortNumber)
            {
                return false;
            }

            return true;
        } // ValidatePortNumber

        // gets a remote interface using the standard ports
        private static IRemoteAte mGetRemoteAteStandardPorts(string ipAddress)
        {
            const int StandardPortNumber = 9944;

            // try the primary port number first
            try
            {               
                IRemoteAte remoteAte = mGetRemoteAte(ipAddress, StandardPortNumber);
                return remoteAte;
            } // try
            catch (RemotingException)
            {
                // move on to the alternate port number
            } // catch

            // try the alternate port number
            const int AlternatePortNumber = 49944;
            try
            {                
                IRemoteAte remoteAte = mGetRemoteAte(ipAddress, AlternatePortNumber);
                return remoteAte;
            } // try
            catch (RemotingException)
            {
                throw new RemoteException("The target application did not respond on either the primary or alternate network port.\n" + 
                    "Check the application's View->Preferences::Remote 'Network Port Status'.");
            } // catch
        } // mGetRemoteAteStandardPorts

        // gets a remote interface using custom port defined in the registry
        private static IRemoteAte mGetRemoteAteUserPort(string ipAddress)
        {          
            // open the remote registry and get the custom user port
            string hostName = Dns.GetHostEntry(ipAddress).HostName;

            RegistryKey localMachine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, hostName);
            string strPort = GetUserPort(localMachine);
            
            // bail if key was not found, never set, or bogus value set
            bool isPortValid = ValidatePortNumber(strPort);
            if (isPortValid)
            {
                // try the user port number
                int port = int.Parse(strPort);
                try
                {                  
                    IRemoteAte remoteAte = mGetRemoteAte(ipAddress, port);
                    return remoteAte;
                } // try
                catch (RemotingException)
                {   
                    throw new RemoteException("The target application did not respond on user port: '" + port + 
                        "'Check the application's View->Preferences::Remote 'Network Port Status'.");
                } // catch
            } // if
            else
            {
                throw new RemoteException("The target machine has an invalid user port entry: '" + strPort + "'.");
            } // else
        } // mGetRemoteAteUserPort

        // gets a remote interface on the specified port number
        private static IRemoteAte mGetRemoteAte(string ipAddress, int portNumber)
        {
            Type type = typeof(IRemoteAte);
            IRemoteAte remoteAte = (IRemoteAte)Activator.GetObject(type, "tcp://" + ipAddress + ":" + portNumber + "/ATERM");
            
            // trigger network exception if the scope isn't running on the port
            remoteAte.Ping();

            return remoteAte;	
        } // mGetRemoteAte
    } // RemoteUtilities class
} // Agilent.Infiniium.AppFW.Remote namespace
