/*
 * Runs a test step that asks RalroTra.AnalysisFunctions, bound to the connection from IOManager.I,
 * to show the worst case in context, passing "MAX" or "MIN" from ZoomType. The UI value and the
 * NumUIInContext count are passed only when UI is defined. The step returns true only when no
 * exception is thrown.
 */
using System;

using TestStepLib.Transforms;

namespace TestStepLib.Steps
{
	public class ShowWorstInContextStep:TestStep
	{
		public enum eZoomType
		{
			ZOOM_TO_MIN = 0,
			ZOOM_TO_MAX = 1
		}

		public enum eMeasNum
		{
			MEAS1 = 0,
			MEAS2 = 1,
			MEAS3 = 2,
			MEAS4 = 3,
			MEAS5 = 4
		}

		public long TimeoutMs = -1;
		public eZoomType ZoomType = eZoomType.ZOOM_TO_MAX;
		public string UI = string.Empty;
        public string NumUIInContext = "10.0";
       
		public ShowWorstInContextStep()
		{
		}

		public override bool ImplementPerformStep()
		{
			bool fSuccessFlag = false;

			RalroTra.Sicl io = IOManager.I.GetConnection();
			try
			{
				// -1 leaves the connection's own timeout in place.
				if (TimeoutMs != -1)
				{
					io.Timeout = TimeoutMs;
				}
				string type = ZoomType == eZoomType.ZOOM_TO_MAX ? "MAX" : "MIN";

				RalroTra.AnalysisFunctions.IO = io;

				bool useUI = false;
				double eUI = 0;
                TranslateParam(UI, ref eUI);
                if (ParameterDefined(UI))
					useUI = true;

				// NumUIInContext is always translated, but it is only used when UI is defined.
				double tNumUIInContext = 0;
				TranslateParam(NumUIInContext, ref tNumUIInContext);
				if (useUI)
					RalroTra.AnalysisFunctions.ShowWorstInContext(type, eUI, tNumUIInContext);
				else
					RalroTra.AnalysisFunctions.ShowWorstInContext(type);

				io.ClearErrorQueue();

				fSuccessFlag = true;
			}
			catch(Exception exception)
			{
				// Any failure is reported here, and the step returns false.
				AppDebug.DoException(exception, "Error Zooming to Min/Max.");
			}

			return fSuccessFlag;
		}
	}
}
