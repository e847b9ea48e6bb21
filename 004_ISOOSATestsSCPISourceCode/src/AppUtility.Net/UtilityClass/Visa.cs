using System;
using System.Collections.Generic;
using Ivi.Visa.Interop;

namespace RalroTra
    {
    public class Visa
        {
        public class ExternalDeviceInfo
            {
            public string IDN;                  // Instrument Identification string
            public string SiclAddress;          // SICL address
            public string VisaAddress;          // VISA address
            public string VisaAlias;            // VISA alias
            public bool IsCurrentConnection;  
            }

        //Must have at least Access Permissions to VXI PlugAndPlay and Hardware compontents to be authorized to use this function
        public static List<ExternalDeviceInfo> FindConnectedDevices()
            {

            ResourceManager rscManager = new ResourceManager();
            string[] strRscs = rscManager.FindRsrc("?*INSTR");

            List<ExternalDeviceInfo> foundDevices = new List<ExternalDeviceInfo>();

            foreach (var rscName in strRscs)
                {                                              
                try
                    {
                    var foundModel = rscManager.Open(rscName, AccessMode.NO_LOCK, 10000, null);
                    IFormattedIO488 io = new FormattedIO488Class();
                    io.IO = (IMessage)foundModel;
                    io.WriteString("*IDN?", true);
                    ExternalDeviceInfo device = new ExternalDeviceInfo();
                    device.IDN = io.ReadString();
                    device.VisaAddress = rscName;
                    device.VisaAlias = mGetVisaAlias(rscManager, rscName);
                    device.SiclAddress = ConvertVisaResourceToSicl(rscName);
                    foundDevices.Add(device);
                    foundModel.Close();
                    }
                catch
                    {
                    // We couldn't parse it. This is probably OK; there are other
                    // devices on the bus that aren't oscilloscopes. Ignore exceptions thrown
                    // due to instruments we don't know about.
                    }
                }

            return foundDevices;
            }


        //This function is not in the Visa/User program space, it is in Agilent space
        //  Must have VXI PlugAndPlay component of feature access
        private static string mGetVisaAlias(IResourceManager3 resourceManager, string visaAddress)
            {
            short interfaceNumber = 0;
            short secondaryAddress = 0;
            string VisaClass = string.Empty;

            string UID = string.Empty;
            string visaAliasIfExists = string.Empty;

            resourceManager.ParseRsrcEx(visaAddress, ref interfaceNumber, ref secondaryAddress, ref VisaClass, ref UID, ref visaAliasIfExists);
            
            return visaAliasIfExists;
            }
        
        //This function is not in the Visa/User program space, it is in Agilent space
        //  Must have VXI PlugAndPlay component of feature access
        private static string ConvertVisaResourceToSicl(string visaResource)
            {

            string strSICL = visaResource;
            string visaResLangIndependent = visaResource;
            string[] splitStrings = visaResLangIndependent.Split(new string[] { "::" }, StringSplitOptions.None);
            if (visaResource.StartsWith("ASRL"))
                {
                string portNumber = splitStrings[0].Substring(4, splitStrings[0].Length - 4);
                strSICL = string.Format("com{0},488", portNumber);
                }
            else if (visaResource.StartsWith("GPIB"))
                {
                strSICL = string.Format("{0},{1}", splitStrings[0].ToLower(), splitStrings[1]);
                }
            else if (visaResource.StartsWith("TCPIP"))
                {
                strSICL = string.Format("lan[{0}]:{1}", splitStrings[1], splitStrings[2]);
                }
            else if (visaResource.StartsWith("USB"))
                {
                strSICL = string.Format("{0}[{1}::{2}::{3}::{4}]", splitStrings[0].ToLower(), splitStrings[1], splitStrings[2], splitStrings[3], splitStrings[4]);
                }

            return strSICL;
            }
        }   
    }
