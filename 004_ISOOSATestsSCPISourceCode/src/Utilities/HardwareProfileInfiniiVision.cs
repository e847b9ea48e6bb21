using System;
using System.Collections.Generic;
using Agilent.Infiniium.AppFW.Remote;


namespace RalroTra.Utilities
{
  /// <summary>
  /// Carries values specific to InfiniiVison-based scopes
  /// </summary>
  public class HardwareProfileInfiniiVision : HardwareProfile
  {
    public HardwareProfileInfiniiVision()
    {
      ScreenShotNeedsPostProcessing = true;
      HasPresetCommand = true;
      VerifyScopeConfiguration = true;
      IsScope = true;
      UseScpiInterface = true;
      PrimaryInstrumentNickname = "InfiniiVision";
      CanInvertScreenShots = true;
    }
    /// <summary>
    /// This method does the core part of the screen capture call.
    /// </summary>
    /// <param name="args"></param>
    public override void DoScreenCaptureCommand(ScreenCaptureArgs args)
    {
      string invert = Utils.InvertScreenShots ? "1" : "0";
      args.IO.Output(":HARD:INKS " + invert);
      args.IO.Output(":DISPLAY:DATA? PNG, GRATICULE, COLOR");
    }

    public override void DoPreset(Sicl io)
    {
      io.CheckOutput("*RST");
    }
    /// <summary>
    /// Provides caption text for an optional report item
    /// </summary>
    /// <param name="reportItem"></param>
    /// <returns></returns>
    public override string GetReportItemCaption(OptionalReportItem reportItem)
    {
      switch (reportItem)
      {
        case OptionalReportItem.ScopeSWVersion:
          return "InfiniiVision SW Version";
        case OptionalReportItem.ScopeModelNumber:
          return "InfiniiVision Model Number";
        case OptionalReportItem.ScopeSerialNumber:
          return "InfiniiVision Serial Number";
        default:
          throw new ArgumentOutOfRangeException("reportItem");
      }
    }

    public override List<String> ParseOptions(string optQuery)
    {
      List<string> temp = base.ParseOptions(optQuery);
      List<string> result = new List<string>();
      foreach (string item in temp)
      {
        string itemOut = item;
        int indexStar = int.MaxValue;

        // Find the first '*' or '(' that starts expanded option data:
        indexStar = mGetSmallerPositiveValue(indexStar, itemOut.IndexOf('*'));
        indexStar = mGetSmallerPositiveValue(indexStar, itemOut.IndexOf('('));

        // Note: sample 3-part option data: 910D*EXP(910A) 
        if (indexStar > 0 && indexStar < itemOut.Length)
        {
          itemOut = itemOut.Substring(0, indexStar);
        }

        result.Add(itemOut);
      }
      return result;
    }

    /// <summary>
    /// Determines the smaller of two values, ignoring negative ones
    /// </summary>
    /// <param name="value1"></param>
    /// <param name="value2"></param>
    /// <returns>0 if both values are negative</returns>
    private static int mGetSmallerPositiveValue(int value1, int value2)
    {
      const int notFound = 0;

      if (value1 < 0)
      {
        // Neither value is valid for processing:
        if (value2 < 0)
        {
          return notFound;
        }
        return value2;
      }
      // Just the first value is valid for processing:
      if (value2 < 0)
      {
        return value1;
      }

      return Math.Min(value1, value2);
    }
  }
}
