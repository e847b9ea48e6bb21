/*
 * Detects which data-format version a saved project's report file uses and upgrades it one version
 * at a time to the format the ComplianceReporter expects. The version comes from the DataFormat
 * element, or, for files without one, from a fixed table keyed by legacy application name.
 * GetDataCharacteristicsFromFile only inspects a report.dat and builds a text list of what a
 * conversion would change. BringDataFormatUpToDate rewrites the file: for each step it runs a
 * version-specific transform, re-serializes through an identity XSLT into a temporary file and
 * swaps that file in before reading the version again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using RalroTra;

using TestStepLib;
using TestStepLib.Objects;

namespace TestStepLib.Transforms
{
    public class DataFormatConverter
    {
        /// <summary>
        /// Order matters: CombineCharacteristics keeps whichever value comes earlier in this list.
        /// </summary>
        public enum Characteristic
        {
            Unknown,
            Unusable,
            NeedsUpgrade,
            NeedsConversion,
            OK
        }

        /// <summary>
        /// XmlEnum makes serialization write the numeric value, so the DataFormat element holds
        /// text such as "3". The numeric order is the upgrade order, with DDR2CC at -1 below all
        /// others.
        /// </summary>
        public enum eDataFormat
        {
            [XmlEnum("-1")]
            LegacyVersionDDR2CC = -1,
            [XmlEnum("0")]
            LegacyVersionNoTrials,
            [XmlEnum("1")]
            LegacyVersionExplicitTrials,
            [XmlEnum("2")]
            LegacyVersionEngineeringUnits,
            [XmlEnum("3")]
            LegacyVersionMultiTrials,
            [XmlEnum("4")]
            LegacyVersionDeleteableTrials
        };

        const string LEGACY_APPNAME_DDR2CC = "DDR2 Clock Test Application";
        const string LEGACY_APPNAME_DVI = "DVI Test";
        const string LEGACY_APPNAME_ETHERNET = "Ethernet Test Application";
        const string LEGACY_APPNAME_ETHERNET_V1_0 = "Ethernet Compliance Test";
        const string LEGACY_APPNAME_FBDIMM = "FB-DIMM Test Application";
        const string LEGACY_APPNAME_FC = "Fibre Channel Test Application";
        const string LEGACY_APPNAME_HDMI = "HDMI Test";
        const string LEGACY_APPNAME_PCIE = "PCI-Express Test Application";
        const string LEGACY_APPNAME_SAS = "SAS Test";
        const string LEGACY_APPNAME_SATAII = "Serial ATA Test";
        const string LEGACY_APPNAME_USB = "USB Test";

        const string XML_ELEMENT_COMPLIANCE_REPORTER = "ComplianceReporter";
        const string XML_ELEMENT_DATA_FORMAT = "DataFormat";

        /// <summary>
        /// Maps legacy application names to the format their files were written in; it is used only
        /// when a report has no DataFormat element.
        /// </summary>
        private static readonly Hashtable sLegacyAppDataFormatMap;

        /// <summary>
        /// Supplies the target version for BringDataFormatUpToDate.
        /// </summary>
        readonly ComplianceReporter mComplianceReporter;

        /// <summary>
        /// Must be set before converting from MultiTrials, because that step calls into it.
        /// </summary>
        CoreResultsManager mCoreResultsManager;

        static DataFormatConverter()
        {
            sLegacyAppDataFormatMap = new Hashtable();
            sLegacyAppDataFormatMap[LEGACY_APPNAME_PCIE] = eDataFormat.LegacyVersionNoTrials;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_DVI] = eDataFormat.LegacyVersionNoTrials;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_ETHERNET_V1_0] = eDataFormat.LegacyVersionExplicitTrials;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_ETHERNET] = eDataFormat.LegacyVersionExplicitTrials;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_USB] = eDataFormat.LegacyVersionExplicitTrials;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_DDR2CC] = eDataFormat.LegacyVersionDDR2CC;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_FBDIMM] = eDataFormat.LegacyVersionEngineeringUnits;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_SATAII] = eDataFormat.LegacyVersionEngineeringUnits;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_SAS] = eDataFormat.LegacyVersionEngineeringUnits;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_FC] = eDataFormat.LegacyVersionEngineeringUnits;
            sLegacyAppDataFormatMap[LEGACY_APPNAME_HDMI] = eDataFormat.LegacyVersionEngineeringUnits;
        }

        internal DataFormatConverter(ComplianceReporter complianceReporter)
        {
            mComplianceReporter = complianceReporter;
        }

        public CoreResultsManager CoreResultsManager
        {
            set { mCoreResultsManager = value; }
            get { return mCoreResultsManager; }
        }

        /// <summary>
        /// Reads report.dat in the given folder and appends one line per missing feature to
        /// conversionReasons. The checks are cumulative, so an older format collects every later
        /// line: for LegacyVersionExplicitTrials (1), the lines for multi-trial runs, worst-trial
        /// limits and trial deletion are added, but not those for trials or engineering units. The
        /// result compares the file format with ComplianceReporter.CurrentDataFormat: older gives
        /// NeedsConversion, newer gives NeedsUpgrade and equal gives OK.
        /// </summary>
        public static Characteristic GetDataCharacteristicsFromFile(string applicationName, string path, ref string conversionReasons)
        {
            //Load report.dat
            string reportfile = System.IO.Path.Combine(path, "report.dat");
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(reportfile);

            eDataFormat fileDataFormat = mGetDataFormat(applicationName, xmlDoc);

            // Enum.Parse accepts any number, so a DataFormat such as "-5" yields a value below
            // every known version and is rejected here. Values above the newest version pass and
            // become NeedsUpgrade.
            if (fileDataFormat < (eDataFormat)(-1))
            {
                throw new System.NotSupportedException("Specified project contains unknown data format.");
            }

            // Only DDR2CC (-1) is below zero.
            if (fileDataFormat < 0)
            {
                conversionReasons += "\t- The data model will be updated to support trials.\n";
            }
            if (fileDataFormat < eDataFormat.LegacyVersionExplicitTrials)
            {
                conversionReasons += "\t- The data model will be updated to support engineering units.\n";
            }
            if (fileDataFormat < eDataFormat.LegacyVersionEngineeringUnits)
            {
                conversionReasons += "\t- The data model will be updated to support multi-trial runs.\n";
            }
            if (fileDataFormat < eDataFormat.LegacyVersionMultiTrials)
            {
                conversionReasons += "\t- Only the worst " + ComplianceReporter.NUM_EXTREME_TRIALS_TO_STORE + " trials may provide result details (although statistics will continue to include all trials completed).";
                conversionReasons += "Only the worst " + ComplianceReporter.MaxTrialsToStoreFiles  + " trials may have images or other generated files.\n";
            }
            if (fileDataFormat < eDataFormat.LegacyVersionDeleteableTrials)
            {
                conversionReasons += "\t- The data model will be updated to support individual trial deletion capability.";
                conversionReasons += "\n\t- Warning: All legacy results will be treated as though executed at the same time.\n";
            }
            if (fileDataFormat < ComplianceReporter.CurrentDataFormat)
            {
                return Characteristic.NeedsConversion;
            }
            if (fileDataFormat > ComplianceReporter.CurrentDataFormat)
            {
                return Characteristic.NeedsUpgrade;
            }

            return Characteristic.OK;
        }

        /// <summary>
        /// Returns the smaller of the two by enum order. For example, NeedsConversion with OK gives
        /// NeedsConversion, and Unusable with NeedsUpgrade gives Unusable.
        /// </summary>
        public static Characteristic CombineCharacteristics(Characteristic lhs, Characteristic rhs)
        {
            if (lhs >= rhs)
            {
                return rhs;
            }

            return lhs;
        }

        /// <summary>
        /// Each pass advances one version. The DataFormat element is set to the next value, the
        /// matching transform edits the document in memory, an identity XSLT writes it indented as
        /// Unicode to reportfile.tmp, and that file replaces reportfile. The version is then read
        /// back from the rewritten file, so the loop stops once it reaches
        /// mComplianceReporter.DataFormat.
        /// </summary>
        internal void BringDataFormatUpToDate(string applicationName, string reportfile)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.Load(reportfile);

            eDataFormat sDataFormatVersion = mGetDataFormat(applicationName, xmlDoc);
            while (sDataFormatVersion < mComplianceReporter.DataFormat)
            {
                // DDR2CC jumps straight to EngineeringUnits; every other version moves to the next
                // number, for example NoTrials (0) to ExplicitTrials (1).
                eDataFormat nextDataFormatVersion = (sDataFormatVersion == eDataFormat.LegacyVersionDDR2CC) ? eDataFormat.LegacyVersionEngineeringUnits : sDataFormatVersion + 1;

                XmlTextWriter textFile = null;
                string newFile = reportfile + ".tmp";
                try
                {
                    mChangeDataFormatElement(ref xmlDoc, nextDataFormatVersion);
                    // For DDR2CC this throws before the temporary file is created, so reportfile
                    // is left as it was.
                    mDoManualPreTransform(xmlDoc, sDataFormatVersion, nextDataFormatVersion);

                    string identityTransformFile = System.IO.Path.Combine(Settings.GetInstance().ApplicationDataDir, "identity.xsl");
                    CreateIdentityTransformFile(identityTransformFile);

                    //Load the Xslt
                    XslCompiledTransform xslTransform = new XslCompiledTransform();
                    xslTransform.Load(identityTransformFile);
                    //Select element to be transformed
                    XmlElement element = xmlDoc.DocumentElement;
                    //Create xpath navigator based on the document element
                    XPathNavigator navigator = element.CreateNavigator();

                    textFile = new XmlTextWriter(newFile, System.Text.Encoding.Unicode);
                    textFile.Formatting = Formatting.Indented;

                    xslTransform.Transform(navigator, textFile);

                    File.Delete(identityTransformFile);
                }
                finally
                {
                    if (textFile != null)
                    {
                        textFile.Close();
                    }
                }

                // Reached only after the transform has completed; the original is deleted and the
                // .tmp file takes its name.
                File.Delete(reportfile);
                File.Move(newFile, reportfile);

                xmlDoc.Load(reportfile);
                sDataFormatVersion = mGetDataFormat(applicationName, xmlDoc);
            }
        }

        /// <summary>
        /// Writes the XSLT text line by line; its first template copies every attribute and node
        /// unchanged.
        /// </summary>
        private static void CreateIdentityTransformFile(string transformFile)
        {
            List<string> payload = new List<string>();

            payload.Add("<xsl:stylesheet xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" version=\"2.0\">");
            payload.Add("<xsl:template match=\"@*|node()\">");
            payload.Add("<xsl:copy>");
            payload.Add("<xsl:apply-templates select=\"@*|node()\"/>");
            payload.Add("</xsl:copy>");
            payload.Add("</xsl:template>");
            payload.Add("<xsl:copy>");
            payload.Add("</xsl:copy>");
            payload.Add("</xsl:stylesheet>");

            StreamWriter writer = new StreamWriter(transformFile);
            foreach (string str in payload)
            {
                writer.WriteLine(str);
            }

            writer.Close();
        }

        private static eDataFormat mGetDataFormat(string applicationName, System.Xml.XmlDocument xmlDoc)
        {
            XmlNode dataFormatElement = xmlDoc.GetElementsByTagName(XML_ELEMENT_DATA_FORMAT).Item(0);
            eDataFormat format;

            if (dataFormatElement == null)
            {
                try
                {
                    // An application name missing from the table yields null, and unboxing null to
                    // the enum throws NullReferenceException; the user is shown an error and the
                    // exception is rethrown.
                    format = (eDataFormat)sLegacyAppDataFormatMap[applicationName];
                }
                catch (NullReferenceException)
                {
                    UserMsg.Tell("Legacy project import not supported.", UserMsg.EMsgType.Error);
                    throw;
                }
            }
            else
            {
                // Parses the element text by name or number, so "2" gives
                // LegacyVersionEngineeringUnits.
                return (eDataFormat)Enum.Parse(typeof(eDataFormat), dataFormatElement.InnerText);
            }

            return format;
        }

        /// <summary>
        /// When the element is missing it is created and inserted as the first child of the first
        /// ComplianceReporter element; otherwise only its text changes.
        /// </summary>
        private void mChangeDataFormatElement(ref XmlDocument xmlDoc, eDataFormat newFormat)
        {
            XmlElement dataFormatElement = (XmlElement)xmlDoc.GetElementsByTagName(XML_ELEMENT_DATA_FORMAT).Item(0);

            if (dataFormatElement == null)
            {
                dataFormatElement = xmlDoc.CreateElement("", XML_ELEMENT_DATA_FORMAT, "");
                XmlText text = xmlDoc.CreateTextNode(Utils.EnumToString(newFormat));
                dataFormatElement.AppendChild(text);

                XmlElement reporterElement = (XmlElement)xmlDoc.GetElementsByTagName(XML_ELEMENT_COMPLIANCE_REPORTER).Item(0);
                reporterElement.InsertBefore(dataFormatElement, reporterElement.FirstChild);
            }
            else
            {
                dataFormatElement.InnerText = Utils.EnumToString(newFormat);
            }
        }

        /// <summary>
        /// Only the four listed one-step pairs run a transform, and DDR2CC always throws. Any other
        /// pair changes nothing here, leaving the DataFormat element update as the only edit.
        /// </summary>
        private void mDoManualPreTransform(XmlDocument xmlDoc, eDataFormat fromVersion, eDataFormat toVersion)
        {            
            if (fromVersion == eDataFormat.LegacyVersionDDR2CC)
            {
                throw new System.NotSupportedException("Cannot convert a DDR2CC project.");
            }
            else if (fromVersion == eDataFormat.LegacyVersionNoTrials && toVersion == eDataFormat.LegacyVersionExplicitTrials)
            {
                XmlTransformNoTrialsToExplicitTrials.TransformDocument(xmlDoc);
            }
            else if (fromVersion == eDataFormat.LegacyVersionExplicitTrials && toVersion == eDataFormat.LegacyVersionEngineeringUnits)
            {
                XmlTransformToEngineering.TransformEngineeringDocument(xmlDoc);
            }
            else if (fromVersion == eDataFormat.LegacyVersionEngineeringUnits && toVersion == eDataFormat.LegacyVersionMultiTrials)
            {
                XmlTransformToMultiTrials.TransformDocument(xmlDoc);
            }
            else if (fromVersion == eDataFormat.LegacyVersionMultiTrials && toVersion == eDataFormat.LegacyVersionDeleteableTrials)
            {
                // Transform the raw data to the format for deleteable trials
                this.CoreResultsManager.TransformRawDataToDeletableTrialsFormat();
            }
        }
    }
}
