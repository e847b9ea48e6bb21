using System;
using System.IO;
using Agilent.Infiniium.AppFW.Remote;


namespace RalroTra.Utilities
{
  public class HardwareProfileDca : HardwareProfile
  {
    public HardwareProfileDca()
    {
      ScreenShotsCaptureTranslucentDialogs = true;
      AppIsRunningOnInstrument = true;
      HostExecutableWindowName = "86100C";
      VerifyScopeConfiguration = true;
      IsScope = true;
      UseScpiInterface = true;
      SupportsLocalHost = true;
      RemoteInterfaceRequiresLicense = true;
    }
    /// <summary>
    /// This method does the core part of the screen capture call.
    /// </summary>
    /// <param name="args"></param>
    public override void DoScreenCaptureCommand(ScreenCaptureArgs args)
    {
      string filename = Path.GetFileNameWithoutExtension(args.FullPath) + ".gif";
      string allAccessPath = @"D:\User Files";
      string scopePath = Path.Combine(allAccessPath, filename);
      string cmd = ":DISK:SIM '" + scopePath.Replace("'", "''") + "',grat,norm";
      args.IO.Output(cmd);


      // Adjust fullpath to the one the scope uses
      args.FullPath = Path.Combine(args.ReportFilesDir, filename);
      args.RelPath = Path.Combine(Path.GetDirectoryName(args.RelPath), filename);

      // Wait for the scope to create it (5s timeout )
      Utils.WaitForFileCreation(scopePath, 5000, 1000);


      // Scope needs some extra time to finish saving the image.
      Utils.WaitForFileCompletion(scopePath, 5000, 1000);

      // move the image
      File.Copy(scopePath, args.FullPath);
      File.Delete(scopePath);
    }
    /// <summary>
    /// Save the scope setup with the given fullpath. Formats it as needed for the scope.
    /// </summary>
    /// <param name="io"></param>
    /// <param name="fullPath"></param>
    /// <returns>the file path used.</returns>
    public override string SaveScopeSetup(Sicl io, string fullPath)
    {
      string allAccessPath = System.IO.Path.Combine(@"D:\User Files", @"setups");
      fullPath = System.IO.Path.Combine(allAccessPath, System.IO.Path.GetFileName(fullPath));
      io.CheckOutput(":DISK:STORE SETUP, '" + fullPath.Replace("'", "''") + "';");
      return fullPath;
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
          return "Infiniium SW Version";
        case OptionalReportItem.ScopeModelNumber:
          return "Infiniium Model Number";
        case OptionalReportItem.ScopeSerialNumber:
          return "Infiniium Serial Number";
        default:
          throw new ArgumentOutOfRangeException("reportItem");
      }
    }
  }
}
