// TEMPORARY placeholders so that the build reaches method bodies; each is replaced by its real class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TestStepLib.Objects;
namespace TestStepLib
{
    public class GeneratedFileSaveStatus { }
}
