namespace Agilent.Infiniium.AppFW.Basics
{
  public class PublicAteConstants {

    private const double KILO = 1000d;
    private const double MEGA = 1e+06;

    // Define new enumeration for next-generation GUI frame, to make transition easier
    public enum RTFrameVersion { Legacy, TRex };

    // This string is being stashed in the Schema so that a new-gen app can reference it easily.
    // Use this constant to avoid mis-naming the path accidentally.
    public static readonly string ActiveLimitSetNameConfig = "ActiveLimitSetName";

    public static readonly double MaxMemForFunctions = ((1.0e+7) * 3.2);
    public const double SafeMaxDouble = double.MaxValue;
    public const double SafeMinDouble = double.MinValue;
  }

  public class AteConstants : PublicAteConstants {
    #region Enums
    public enum RunUntil {
      Once,
      NTimes,
      Pass,
      Fail,
      Forever,
      Margin
    };

    public static readonly string RUN_UNTIL_FAIL = "Fail";
    public static readonly string RUN_UNTIL_MANUAL_STOP = "Forever";
    public static readonly string RUN_UNTIL_N_TIMES = "N Times";
    public static readonly string RUN_UNTIL_MARGIN = "Margin < N";
    public static readonly string RUN_UNTIL_ONCE = "Once";
    public static readonly string RUN_UNTIL_PASS = "Pass";
    public static readonly string RUN_UNTIL_NONE = "(None)";

    // If you change this string, you will need to update places who've hard-coded it.
    public static readonly string RUN_UNTIL_UNAVAILABILITY_MARKER = "~";

    #endregion

    public const string NOT_AVAILABLE = "Not Available.";
    public const string ApplicationNameSuffix = " Application";
    public static readonly string STR_ACCEPTS_USER_DEFINED_TEXT = "(Accepts user-defined text)";
    public static readonly string STR_DOESNT_ACCEPT_USER_DEFINED_TEXT = "This configuration item does not accept user-defined values.";

    public const int MaxNumUserFunctions = 4;
    public const int MaxNumWaveformMemories = 4;

    public const int NumGraticuleYDivisions = 8;
    public const int NumGraticuleXDivisions = 10;

    public const int MaxWindowsFullPathLength = 259;
  }
}
