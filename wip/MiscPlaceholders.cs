// TEMPORARY placeholders so that the build reaches method bodies; each is replaced by its real class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TestStepLib.Objects;
namespace TestStepLib
{
    public class TestIdLimitsPair { public int TestId; public TestStepLib.Steps.ComplianceLimits Limits; }
}
namespace TestStepLib.Transforms
{
    public class XmlTransformToEngineering
    {
        public static void TransformEngineeringDocument(XmlDocument d) { throw new NotImplementedException(); }
        public class ValueAndUnits
        {
            public static ValueAndUnits Parse(XmlNode n) { throw new NotImplementedException(); }
            public static ValueAndUnits Parse(XmlNode n, bool b) { throw new NotImplementedException(); }
            public string Units; public double DoubleValue;
        }
    }
}
namespace ZenriVio.Forms
{
    public class ChooseLimitSetDialog : Form { public ChooseLimitSetDialog(ZenriVio.LimitModel m) { } public string Action; public string LimitFileFullPath; }
}
namespace TestStepLib.Steps
{
    public abstract class CheckSignalStep : TestStep { protected bool mAllowNext; protected abstract bool ImplementCheck(RalroTra.Sicl io); public override bool ImplementPerformStep() { throw new NotImplementedException(); } }
}
namespace RalroTra
{
    public static class AnalysisFunctions
    {
        public static Sicl IO;
        public static void ShowWorstInContext(string s) { throw new NotImplementedException(); }
        public static void ShowWorstInContext(string s, double a, double b) { throw new NotImplementedException(); }
    }
}
