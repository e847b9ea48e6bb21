using System; 
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote;


namespace RalroTra.Utilities
{
  public class HardwareProfile
  {
    #region Fields
    /// <summary>
    /// True if the scope reports frame versions.
    /// </summary>
    public bool HasFrameVersions { get; protected set; }

    /// <summary>
    /// Query that returns the Major.Minor.Revision frame version of the attached scope.
    /// This query should return the older frame version if the scope doesn't support the new command.
    /// </summary>
    public string FrameVersionQuery { get; protected set; }

    /// <summary>
    /// True if the scope supports SuperFrame mode.
    /// </summary>
    public bool HasSuperFrameMode { get; protected set; }

    /// <summary>
    /// True if the application may have both local and remote sessions with a 5000 scope.
    /// </summary>
    public bool CheckConnectionTriggers { get; protected set; }

    /// <summary>
    /// True if the the screen shots capture images of translucent dialogs.
    /// </summary>
    public bool ScreenShotsCaptureTranslucentDialogs { get; protected set; }

    /// <summary>
    /// True if the application is running on the instrument. False if the application is running on a PC.
    /// </summary>
    public bool AppIsRunningOnInstrument { get; protected set; }

    /// <summary>
    /// Window name of the host executable on the instrument.
    /// </summary>
    public string HostExecutableWindowName { get; protected set; }

    /// <summary>
    /// InfiniiVision 5000 doesn't add the scale for a screen shot to a report.
    /// </summary>
    public bool IncludeScaleInfoInScreenShot { get; protected set; }

    /// <summary>
    /// Defective color grade inversion for DCA.
    /// </summary>
    public bool ColorGradeInversionIsDefective { get; protected set; }

    /// <summary>
    /// The InfiniiVision 5000 scopes uses the png format resulting in a transparent color.  The normal mode results in a black background and the inverted in a white image.
    /// </summary>
    public bool ScreenShotNeedsPostProcessing { get; protected set; }

    /// <summary>
    /// The 9000 series scope has a preset command.
    /// </summary>
    public bool HasPresetCommand { get; protected set; }

    /// <summary>
    /// The 86100A+B and the 9000 series need to have the scope setup saved.
    /// </summary>
    public bool VerifyScopeConfiguration { get; protected set; }

    /// <summary>
    /// The 9000 series is a "Scope", so some reports look a little different.
    /// </summary>
    public bool IsScope { get; protected set; }

    /// <summary>
    /// True if the instrument is controlled through SCPI commands.
    /// </summary>
    public bool UseScpiInterface { get; protected set; }

    #endregion Fields

    #region Properties

    /// <summary>
    /// The file system location of the program files directory
    /// </summary>
    protected static string ProgramFilesDir
    {
      get
      {
        string temp = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        return temp;
      }
    }
    /// <summary>
    /// The file system location of the common programs directory
    /// </summary>
    protected static string ApplicationDataDir
    {
      get
      {
        string temp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        return temp;
      }
    }

    /// <summary>
    /// The file system location of the personal documents directory
    /// </summary>
    protected static string CommonDocumentsDir
    {
      get
      {
        string temp = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        return temp;
      }
    }


    /// <summary>
    /// When Local Host is supported a user's local instrument doesn't need to be a listed an InstrumentReservation option
    /// </summary>
    public bool SupportsLocalHost { get; protected set; }

    /// <summary>
    /// Indicates whether the remote interface requires a license
    /// </summary>
    public bool RemoteInterfaceRequiresLicense { get; protected set; }

    /// <summary>
    /// Application specific description for primary instrument
    /// </summary>
    private string mPrimaryInstrumentNickname = string.Empty;

    /// <summary>
    /// Application specific description for primary instrument
    /// </summary>
    public string PrimaryInstrumentNickname
    {
      get { return mPrimaryInstrumentNickname; }
      set { mPrimaryInstrumentNickname = value; }
    }

    /// <summary>
    /// InfiniiVision will render a white image by default.  This is legacy, so always supported.
    /// </summary>
    public bool CanInvertScreenShots { get; protected set; }

    /// <summary>
    /// Used to determine if a 86100D specific checkbox should be included in the UI.
    /// </summary>
    public bool HasColorGrade { get; protected set; }
    #endregion Properties

    #region Virtual Methods
    /// <summary>
    /// This method does the core part of the screen capture call.  Intended to be overridden by a derived class.
    /// </summary>
    /// <param name="args"></param>
    public virtual void DoScreenCaptureCommand(ScreenCaptureArgs args)
    {
    }

    public virtual void DoPreset(Sicl io)
    {
    }
    /// <summary>
    /// Intended to be overridden by a derived class. 
    /// Save the scope setup with the given fullpath. Formats it as needed for the scope.
    /// </summary>
    /// <param name="io"></param>
    /// <param name="fullPath"></param>
    /// <returns>the file path used.  N/A if the scope doesn't need a scope setup.</returns>
    public virtual string SaveScopeSetup(Sicl io, string fullPath)
    {
      return String.Empty;
    }

    /// <summary>
    /// AppRelative directory of this hardware
    /// </summary>
    /// <param name="exeDirectory"></param>
    /// <returns></returns>
    public virtual string GetApplicationDataDir(string exeDirectory)
    {
      string temp = StringUtils.GetTextFollowing(exeDirectory, ProgramFilesDir + @"\");
      string result = System.IO.Path.Combine(ApplicationDataDir, temp);

      return result;
    }

    /// <summary>
    /// Directory of this hardware to store application-specific documents
    /// </summary>
    /// <param name="exeDirectory"></param>
    /// <returns></returns>
    public virtual string GetCommonDocumentsDir(string exeDirectory)
    {
      string temp = StringUtils.GetTextFollowing(exeDirectory, ProgramFilesDir + @"\");
      string result = System.IO.Path.Combine(CommonDocumentsDir, temp);

      return result;
    }

    /// <summary>
    /// Indicates if a given optional report item should be reported
    /// </summary>
    /// <param name="reportItem">item in question</param>
    /// <returns>True if item should be included in this report</returns>
    public virtual Boolean IncludeInReport(OptionalReportItem reportItem)
    {
      return true;
    }


    /// <summary>
    /// Provides caption text for an optional report item
    /// </summary>
    /// <param name="reportItem"></param>
    /// <returns></returns>
    public virtual string GetReportItemCaption(OptionalReportItem reportItem)
    {
      return string.Empty;
    }

    /// <summary>
    /// Converts a string into a list of substrings based on something specific to this hardware profile
    /// </summary>
    /// <param name="optQuery"></param>
    /// <returns></returns>
    public virtual List<String> ParseOptions(string optQuery)
    {
      List<String> result;
      string queryResult = optQuery.TrimEnd('\n');

      result = new List<string>(queryResult.Split(','));

      return result;
    }

    /// <summary>
    /// Indicates if the user should be alerted when the project folder location changes.
    /// Only do this when necessary.
    /// </summary>
    public bool NeedCheckDefaultProjectLocation { get; protected set; }

    /// <summary>
    /// The warning contains the old location,
    /// so it should only be called when a file is being read from disk. 
    /// </summary>
    /// <param name="scopeFrameVersion"></param>
    /// <param name="oldProjectPath"></param>
    /// <param name="newProjectPath"></param>
    public virtual void WarnIfDefaultProjectLocationChanged(int scopeFrameVersion, string oldProjectPath, string newProjectPath)
    {
    }
    #endregion Virtual Methods
  }
}
