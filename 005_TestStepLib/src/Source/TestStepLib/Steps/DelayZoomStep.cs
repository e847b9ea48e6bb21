/*
 * Test step that sets the instrument's main and delayed (window) timebase scale and position over
 * the connection from IOManager. Every value goes through variable substitution first. The window
 * view command is always sent, and each of the four settings is sent only when its parameter is
 * defined. Any exception is logged and makes the step return false.
 */
using System;
using RalroTra;
using System.Windows.Forms;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for DelayZoomStep.
	/// </summary>
	public class DelayZoomStep: TestStep
	{
		public DelayZoomStep()
		{
		}

        public  string MainScale;
        public  string MainPos;
        public  string DelayedScale;
        public  string DelayedPos;

        public override bool ImplementPerformStep()
        {
            bool retVal = false;

            try
            {
                string mainScale    = Evaluator.SubstituteVars(MainScale);
                string mainPos      = Evaluator.SubstituteVars(MainPos);
                string delayedScale = Evaluator.SubstituteVars(DelayedScale);
                string delayedPos   = Evaluator.SubstituteVars(DelayedPos);
                Sicl connection = IOManager.I.GetConnection();

                // Zoom stuff
                connection.Output(":TIM:VIEW WINDOW");
                // Scales are sent before positions, each as its own command.
                if (ParameterDefined(MainScale)) 
                    connection.Output(":TIM:SCALE " + mainScale);
                if (ParameterDefined(DelayedScale)) 
                    connection.Output(":TIM:WINDOW:SCALE " + delayedScale);
                if (ParameterDefined(MainPos)) 
                    connection.Output(":TIM:POS " + mainPos);
                if (ParameterDefined(DelayedPos)) 
                    connection.Output(":TIM:WINDOW:POS " + delayedPos);

                // Reached only when every command was sent without an exception.
                retVal = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e,"Error Zooming with Delayed Window");
            }

            return retVal;
        }
	}
}
