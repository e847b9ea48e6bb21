// TEMPORARY placeholders so that the build reaches method bodies; each is replaced by its real class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TestStepLib.Objects;
namespace TestStepLib
{
    public class OneOfNCombo : ComboBox
    {
        public string VariableName;
        public Choice[] Choices;
        public string Validate() { throw new NotImplementedException(); }
        public void SetDefaultChoice(string s, bool b) { throw new NotImplementedException(); }
        public void SetEvaluator(Evaluator e) { throw new NotImplementedException(); }
        public void ProcessEntry() { throw new NotImplementedException(); }
        public string GetComboText(string s) { throw new NotImplementedException(); }
        public OneOfNCombo CloneForConfigInfo() { throw new NotImplementedException(); }
    }
    public class ControlValidationInfo { }
    public class ValidatingControlEventArgs : EventArgs { }
    public class PopupNumpad : Form { public string EntryText; }
}
namespace TestStepLib.Customizations.Menu
{
    public class MenuShellExecute : CustomMenuItemBase { public override void PerformMenuAction() { throw new NotImplementedException(); } }
}
namespace TestStepLib.Objects
{
    public class PersistentCfgCombo : ComboBox { }
}
