using System;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for ClearErrorsStep.
	/// </summary>
	public class ClearErrorsStep: TestStep
	{
        [XmlAttribute( "device" )]
        public System.String Device;

		public override bool ImplementPerformStep()
		{
			bool retVal = false;

			try
			{
                //-------- reset error queue
                RalroTra.Sicl IO = IOManager.I.GetConnection();
                
                // clear out prior errors before getting started.
                IO.ClearErrorQueue();

                retVal=true;
            }
			catch (Exception e)
			{
                AppDebug.DoException(e,"Error (DoScopeQuery) Sending Command to Scope.");
			}

			return (retVal);
		}
	}
}
