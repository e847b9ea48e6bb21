/*
 * Splits a comma-separated identification reply into manufacturer, model, serial number and
 * software version. The fields stay null and Valid stays false when fewer than four tokens are
 * found, while ToString returns the trimmed raw text.
 */
using System;

namespace Agilent.Infiniium.AppFW.Basics {
  public class InstrumentIdn {
    readonly string mRawCsv;
    readonly string mManufacturerName;
    readonly string mModelNum;
    readonly string mSerialNum;
    readonly string mSoftwareVersion;
    readonly bool mValid = false;

    public InstrumentIdn(string csvIdn) {
      mRawCsv = csvIdn.TrimEnd();  // Source idn string may have a lingering '\n' that we just lop off.

      string[] tokens = mRawCsv.Split(',');
      // Tokens past the fourth are ignored; "A,B,C" gives three tokens and leaves the object
      // invalid.
      if (tokens.Length < 4) { return; }
      mManufacturerName = tokens[0];
      mModelNum = tokens[1];
      mSerialNum = tokens[2];
      mSoftwareVersion = tokens[3];

      mValid = true;
    }

    public string ManufacturerName { get { return mManufacturerName; } }
    public string ModelNum { get { return mModelNum; } }
    public string SerialNum { get { return mSerialNum; } }
    public string SoftwareVersion { get { return mSoftwareVersion; } }
    public bool Valid { get { return mValid; } }

    public override string ToString() { return mRawCsv; }
  }
}
