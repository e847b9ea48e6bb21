/*
 * Sets up one of twelve numbered display annotations on the scope. The string settings from XML
 * are first translated to typed values, then sent as a series of commands that share the prefix
 * ":DISPlay:ANN<num>". Hiding an annotation sends only the OFF command and leaves its other
 * settings unchanged.
 */
using System;
using RalroTra;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Configures the display annotations
    /// </summary>
    public class AnnotationStep : TestStep
    {
        [XmlElement("Num")]
        public string mNum = "1";
        [XmlElement("Grid")]
        public string mGrid = "1";
        [XmlElement("Display")]
        public string mDisplay = "true";
        [XmlElement("XPosition")]
        public string mXPos = "0.0";
        [XmlElement("YPosition")]
        public string mYPos = "0.0";

        /// <summary>
        /// Empty consructor needed by xml serializer
        /// </summary>
        public AnnotationStep()
            : base()
        {
        }

        /// <summary> performs the step.  </summary>
        /// <returns> True:The Test Passed False: The Test Failed + </returns>
        public override bool ImplementPerformStep()
        {
            bool display = true;
            int grid = 1;
            string message = string.Empty;
            int num = 1;
            double xPos = 0.0;
            double yPos = 0.0;

            this.TranslateParam(this.mDisplay, ref display);
            this.TranslateParam(this.mGrid, ref grid);
            // The step descriptor, after translation, becomes the annotation text.
            this.TranslateParam(this.StepDescriptor, ref message);
            this.TranslateParam(this.mNum, ref num);
            this.TranslateParam(this.mXPos, ref xPos);
            this.TranslateParam(this.mYPos, ref yPos);

            // This check runs before the try block, so an out-of-range number fails the step
            // before any command reaches the scope.
            if ((num <= 0) || (num > 12))
            {
                throw new Exception("Annotation# must be between 1 and 12");
            }

            Sicl scope = IOManager.I.Scope;

            try
            {
                // For example, num = 3 gives ":DISPlay:ANN3", so the first command below is
                // ":DISPlay:ANN3:TEXT".
                string cmd = ":DISPlay:ANN" + num;
                if (!display)
                {
                    scope.Output(cmd + ":DISPlay OFF");
                }
                else
                {
                    //Now perform the command
                    scope.Output(cmd + ":TEXT \"" + message + "\"");
                    // Text, grid and position are sent before DISPlay ON, so the annotation is
                    // already configured when it appears.
                    scope.Output(cmd + ":GRID " + grid);
                    // The double is converted with the current culture's formatting when
                    // concatenated.
                    scope.Output(cmd + ":XPOSition " + xPos);
                    scope.Output(cmd + ":YPOSition " + yPos);
                    scope.Output(cmd + ":DISPlay ON");
                }
            }
            catch (Exception e1)
            {
                // Instrument errors are not handled here and go up to the caller.
                throw e1;
            }

            return true;
        }
    }
}
