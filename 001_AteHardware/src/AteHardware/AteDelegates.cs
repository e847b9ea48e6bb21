using System;
using System.Collections.Generic;
using System.IO;

namespace Agilent.Infiniium.AppFW.Basics
{
  // The old ate framework made pervasive use of un-typesafe delegates to implement functions. You can
  // see from their names that they are all 'pointers' to various return, argument, etc.
  // These type declarations are kept to support compatibility and reduce the level of changing.
  public class AteDelegate
  {
    public delegate bool Bool2StringsBool(string s1, string s2, bool b);
    public delegate bool BoolString(String s);
    public delegate bool BoolStringBool(String s, bool b);
    public delegate bool BoolVoid();
    public delegate System.Windows.Forms.DialogResult DialogResultForm(System.Windows.Forms.Form f);
    public delegate double DoubleString(string s);
    public delegate FileStream FileStreamString(string s);
    public delegate int[] IntArrayInt(int i);
    public delegate int[] IntArrayVoid();
    public delegate int IntVoid();
    public delegate long LongVoid();
    public delegate object[] ObjectArray2Strings(string s1, string s2);
    public delegate object[] ObjectArrayString(String s);
    public delegate object ObjectObjectMethodInfoObjectArray(object o, System.Reflection.MethodInfo mi, object[] oa);
    public delegate object ObjectObjectPropertyInfo(object o, System.Reflection.PropertyInfo pi);
    public delegate string[] StringArrayVoid();
    public delegate string StringString(string s);
    public delegate string StringVersion(Version v);
    public delegate string StringVoid();
    public delegate void Void2Strings(string s1, string s2);
    public delegate void VoidBool(bool b);
    public delegate void VoidBoolBool(bool b1, bool b2);
    public delegate void VoidInt(int i);
    public delegate void VoidIntArray(int[] ia);
    public delegate void VoidIntList(List<int> il);
    public delegate void VoidIntString(int i, string s);
    public delegate void VoidLong(long l);
    public delegate void VoidPropertyInfoObjectObject(System.Reflection.PropertyInfo pi, object o1, object o2);
    public delegate void VoidString(string s);
    public delegate void VoidStringList(List<string> la);
    public delegate void VoidVoid();
  }
}
