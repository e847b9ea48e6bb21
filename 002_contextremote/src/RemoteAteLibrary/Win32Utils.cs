/*
 * Holds the platform-invoke declarations used to read Windows non-client metrics, plus several
 * public enums and an interface of the remote library.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Agilent.Infiniium.AppFW.Remote
{
    internal class Win32Utils
    {
        /// <summary>
        /// Sequential layout with CharSet.Auto mirrors the Win32 LOGFONT, so on Unicode systems the
        /// 32-character face name field is marshalled as wide characters; the field order must not
        /// change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
            public string lfFaceSize;
        }

        /// <summary>
        /// Nests five LOGFONT values in the same order as the Win32 NONCLIENTMETRICS. cbSize has to
        /// be set to the marshalled size of this struct before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct NONCLIENTMETRICS
        {
            public int cbSize;
            public int iBorderWidth;
            public int iScrollWidth;
            public int iScrollHeight;
            public int iCaptionWidth;
            public int iCaptionHeight;
            public LOGFONT lfCaptionFont;
            public int iSmCaptionWidth;
            public int iSmCaptionHeight;
            public LOGFONT lfSmCaptionFont;
            public int iMenuWidth;
            public int iMenuHeight;
            public LOGFONT lfMenuFont;
            public LOGFONT lfStatusFont;
            public LOGFONT lfMessageFont;
        }

        /// <summary>
        /// The SystemParametersInfo action code that fills a NONCLIENTMETRICS structure.
        /// </summary>
        internal const int SPI_GETNONCLIENTMETRICS = 0x0029;

        /// <summary>
        /// The struct is passed by ref so Windows can write into it. SetLastError lets
        /// Marshal.GetLastWin32Error report why a false result occurred, and ExactSpelling false
        /// lets the runtime pick the A or W export that matches CharSet.
        /// </summary>
        [DllImportAttribute("user32.dll", EntryPoint = "SystemParametersInfo",
         SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = false)]
        internal static extern bool SystemParametersInfo(
            int uiAction,
            int uiParam,
            ref NONCLIENTMETRICS ncMetrics,
            int fWinIni);
    }

    public enum CustomPromptAction
    {
        Abort,
        AutoRespond,
        Display
    }

    public enum AutoRecoveryType
    {
        EachTrial,
        EndOfRun
    }

    public enum ExistingResultsAction
    {
        Append,
        Replace
    }

    [Serializable]
    public enum LimitSetType
    {
        //The numeric values were chosen to be backward compatible
        //with this class's original IsOfficial boolean property.
        //In that case, "false" would have been 0 and "true" would
        //have been 1.
        Unknown = 0,
        Official = 1,
        UserDefined = 2
    }

    [Browsable(false)]
    public enum RemoteInterfacePortStatus
    {
        /// <summary>
        /// Explicit numeric values keep the integer form of each status fixed.
        /// </summary>
        Untried = 0,
        Invalid = 1,
        Conflict = 2,
        Active = 3
    }

    [Browsable(false)]
    public interface IRemoteAppUtilities
    {
        [Browsable(false)]
        string ApplicationName { get; }
    }
}
