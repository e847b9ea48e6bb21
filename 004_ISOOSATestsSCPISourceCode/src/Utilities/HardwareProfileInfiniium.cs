using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Agilent.Infiniium.AppFW.Remote;


namespace RalroTra.Utilities
{
  public class HardwareProfileInfiniium: HardwareProfile
  {
    private const int CSIDL_COMMON_DOCUMENTS = 0x002e; // Common documents directory for all users
    private const int MAX_PATH = 260;

    /// <summary>
    /// Returns a PIDL or file system path for a given folder
    /// </summary>
    /// <param name="hwndOwner"></param>
    /// <param name="nFolder"></param>
    /// <param name="hToken"></param>
    /// <param name="dwFlags"></param>
    /// <param name="lpszPath"></param>
    /// <returns></returns>
    [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
    static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

    public HardwareProfileInfiniium()
    {
      HasFrameVersions = true;
      FrameVersionQuery = ":SYSTEM:DATA:VALUE? 'FRAM:VERS'";
      HasSuperFrameMode = true;
      CheckConnectionTriggers = true;
      AppIsRunningOnInstrument = true;
      HostExecutableWindowName = "Scope";
      IncludeScaleInfoInScreenShot = true;
      ColorGradeInversionIsDefective = true;
      ScreenShotNeedsPostProcessing = true;
      HasPresetCommand = true;
      VerifyScopeConfiguration = true;
      IsScope = true;
      UseScpiInterface = true;
      SupportsLocalHost = true;
      PrimaryInstrumentNickname = "Infiniium";
      CanInvertScreenShots = true;
      HasColorGrade = true;
      NeedCheckDefaultProjectLocation = true;
      RemoteInterfaceRequiresLicense = true;
    }

    /// <summary>
    /// This method does the core part of the screen capture call.
    /// </summary>
    /// <param name="args"></param>
    public override void DoScreenCaptureCommand(ScreenCaptureArgs args)
    {
      string query = args.IO.Query(":DISP:CGRADE?");
      bool isColor = query.StartsWith("CG");

      string invert = "NORMAL";
      if (Utils.InvertScreenShots && !isColor)
      {
        invert = "INVERT";
      }

      args.IO.Output(":DISPLAY:DATA? GIF, GRATICULE, ON, " + invert);
    }

    public override void DoPreset(Sicl io)
    {
      io.CheckOutput(":CDIS");
      io.CheckOutput(":SYST:PRESET");
    }
    /// <summary>
    /// Save the scope setup with the given fullpath. Formats it as needed for the scope.
    /// </summary>
    /// <param name="io"></param>
    /// <param name="fullPath"></param>
    /// <returns>the file path used.</returns>
    public override string SaveScopeSetup(Sicl io, string fullPath)
    {
      io.CheckOutput(":DISK:STORE SETUP, '" + (fullPath ?? string.Empty).Replace("'", "''") + "';");
      return fullPath;
    }

    /// <summary>
    /// Directory of this hardware to store application-specific documents
    /// </summary>
    /// <param name="exeDirectory"></param>
    /// <returns></returns>
    public override string GetCommonDocumentsDir(string exeDirectory)
    {
      string temp = StringUtils.GetTextFollowing(exeDirectory, @"\Contoso\");
      StringBuilder pathBuilder = new StringBuilder(MAX_PATH);
      SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_DOCUMENTS, IntPtr.Zero, 0 , pathBuilder);
      string result = System.IO.Path.Combine(pathBuilder.ToString(), temp);

      return result;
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

    /// <summary>
    /// Warns the user when projects exist in the legacy project location.
    /// </summary>
    /// <param name="scopeFrameVersion"></param>
    /// <param name="oldProjectPath"></param>
    /// <param name="newProjectPath"></param>
    public override void WarnIfDefaultProjectLocationChanged(int scopeFrameVersion, string oldProjectPath, string newProjectPath)
    {
      if (scopeFrameVersion >= 1)
      {
        if (Utils.PathContainsSubdirectories(oldProjectPath))
        {
          string message = "The default location for projects has changed to:\n" + newProjectPath +
            "\n\nFiles exist in the legacy location for projects:\n" + oldProjectPath +
            "\n\nIf you don't see your project in the Open dialog, try navigating to the legacy location.";
          UserMsg.Tell(message, UserMsg.EMsgType.Info);
        }
      }
    }
  }
}
