/*
 * Writes one line of translated text either to a file or, when the translated filename is empty,
 * to the Windows debug output through OutputDebugString. The file is replaced or appended to
 * according to mFileMode, with an optional UTC timestamp prefix, and the step reports success in
 * every case.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;

using RalroTra;
using Agilent.Infiniium.AppFW.Basics;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for TraceStep.
	/// </summary>
	public class TraceStep : TestStep
	{
		[DllImport("kernel32", EntryPoint="OutputDebugString")]
		static extern private void OutputDebugString(String msg);

		public enum FILEMODE {CREATENEW,APPEND}

		[XmlElement("Text")]
		public string mText = "";

		[XmlElement("Filename")]
		public string mFilename = "";

		[XmlElement("FileMode")]
		public FILEMODE mFileMode = FILEMODE.APPEND;

		[XmlElement("NeedTime")]
		public bool mNeedTime = false;

		public TraceStep()
		{
		}

		public override bool ImplementPerformStep()
		{
			string filename = "";
            // Both the filename and the text go through TranslateParam before use, so the
            // emptiness test below applies to the translated filename.
            TranslateParam(mFilename, ref filename);

			string text = "";
			TranslateParam(mText, ref text);

			if (filename.Length > 0)
			{
				try
				{
					StreamWriter m_File;

					if (mFileMode == FILEMODE.CREATENEW)
					{
						// CreateText replaces any existing file, while the APPEND default below
						// adds to it.
						m_File = System.IO.File.CreateText(filename);
					}
					else
					{
						m_File = System.IO.File.AppendText(filename);
					}

					if (mNeedTime)
					{
						// With mNeedTime, the line takes the form "<UTC time>: <text>".
						m_File.WriteLine("{0}: {1}", DateTime.UtcNow, text);
					}
					else
					{
						m_File.WriteLine(text);
					}

					m_File.Close();
				}
				catch
				{
				}
			}
			else
			{
				OutputDebugString(text);
			}

			return true;
		}
	}
}
