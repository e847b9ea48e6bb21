using System;
using System.Text.RegularExpressions;
using MathExpr;
using RalroTra;

namespace TestStepLib
{
	public class Evaluator
	{
		//---------------- Public Static instance of the Evaluator ---------------
		//
		// A public method is provided so that the Evaluator can only be created
		// by calling Instance
		private static Evaluator sInstance = new Evaluator();
		public static Evaluator Instance { get { return sInstance;} }

		//---------------- Expose The SymbolTable -----------------------
		// A public method is provided so that other parts of the executable
		// can get at the symbol table
		private static MathExpr.SymbolTable sSymbolTable;
		public static MathExpr.SymbolTable SymbolTable{ get {return sSymbolTable;} }

		//---------------- Constants, and the parser object ---------------

		private const string standardformat = "0.0########e+00";
		private const string format = "{0:At4}";
		public static MathExpr.Parser mParser = new MathExpr.Parser();
		private static MathExpr.Evaluator sMathEvaluator;

		//---------------- Expression Tokenizers -----------------------
		private static Regex reSci = new Regex(@"^([\+\-]*)([0-9]+)\.([0-9]+)e([\+\-][0-9]+)$", RegexOptions.Compiled);
		private static Regex reAssignment = new Regex(@"^\s*([0-9A-Za-z_]+)\s*=\s*(.*)$", RegexOptions.Compiled);

		// don't put a * on this last optional expression, so we won't eat up
		// successive percent_substitutions
		private static Regex rePercentSubst = new Regex(@"(.*)%(.*):([^%]*)%(.*)",RegexOptions.Compiled|RegexOptions.Singleline);

		// group 3 has the contents to evaluate, 2 contains all, no*, 1 contains preamble, 4 contains epilog, *=0 or more
		private static Regex reVar = new Regex(@"(.*)(%ST:([^%]*)%)(.*)",RegexOptions.Compiled|RegexOptions.Singleline);
		private static Regex reEval = new Regex(@"(.*)(%EV:([^%]*)%)(.*)",RegexOptions.Compiled|RegexOptions.Singleline);
		private static Regex reCFG = new Regex(@"(.*)(%CFG:([^%]*)%)(.*)",RegexOptions.Compiled|RegexOptions.Singleline);
		private static Regex reSTG = new Regex(@"(.*)(%STG:([^%]*)%)(.*)",RegexOptions.Compiled|RegexOptions.Singleline);

		private static Regex reSTREQ = new Regex(@"(.*)(streq\(([^%]*),([^)%]*)\))(.*)",RegexOptions.Compiled|RegexOptions.Singleline);

//		abs(x)Absolute value
//		ceiling(x)Returns the smallest integer not less than x
//		floor(x)Returns the largest integer not greater than x
//		intround(A)Rounds the number to the nearest integer
//		IsOdd(x)	Returns 1 if x is an odd number, 0 otherwise.

		private static double abs(double d) {return (d>0) ? d : -d; }
		private static double ceiling(double d) {return Math.Ceiling(d); }
		private static double floor(double d) {return Math.Floor(d); }
		private static double min(double d1, double d2) { return Math.Min(d1,d2); }
		private static double max(double d1, double d2) { return Math.Max(d1,d2); }
		private static double intround(double d) {return (int)Math.Floor(d+.5); }
		private static double IsOdd(double d) {return ((int)d)%2!=0 ? 1 : 0; }

		// Hide constructor, so instance can only be created by Instance
		private Evaluator()
		{
			if (sSymbolTable == null)
			{
				sSymbolTable = new MathExpr.SymbolTable();
				sMathEvaluator = new MathExpr.Evaluator(sSymbolTable);
				sSymbolTable.InstallFunction("abs",new CustomFX(abs));
				sSymbolTable.InstallFunction("ceiling",new CustomFX(ceiling));
				sSymbolTable.InstallFunction("floor",new CustomFX(floor));
				sSymbolTable.InstallFunction("intround", new CustomFX(intround));
				sSymbolTable.InstallFunction("IsOdd",new CustomFX(IsOdd));
				SetVar("Infinity",9.99999e37);  // do this here since it isn't set in datafiles.
			}
		}

		public void SaveVariables(string filename)
		{
			SymbolTable.DoubleVal[] syms = sSymbolTable.AllSymbols;
			TestList.SendObjectToFile(syms,typeof(SymbolTable.DoubleVal[]),filename);
		}

		public void LoadVariables(string filename)
		{
			SymbolTable.DoubleVal[] syms = null;
			try
			{
				syms = (SymbolTable.DoubleVal[])Utils.GetObjectFromFile(typeof(SymbolTable.DoubleVal[]),filename);
			}
			catch (Exception)
			{
			}
			if (syms != null)
				foreach (SymbolTable.DoubleVal dv in syms)
				{
					sSymbolTable.SetSymbolValue(dv.Name,dv.Value);
				}
		}

		// Part is numbers to right of decimal point,
		// Places is number of digits to round it to.
		public string RoundPart(string Part,int Places)
		{
			int shiftdigits = Part.Length - Places;
			int intpart = Int32.Parse("0"+Part);
			string zeros = "";

			// need to shift decimal Part or Places to round it.
			if (shiftdigits > 0)
			{
				intpart = (int)Math.Round(intpart / Math.Pow(10,shiftdigits),0);
				return intpart.ToString().PadLeft(Places,'0');
			}

			// otherwise we need to pad zeros out on the left of PlacesString, then print.
			zeros = zeros.PadLeft(Places,'0');
			return String.Format("{0:"+zeros+"}",intpart);
		}

		public static string FormatSci(double num)
		{
			PrecisionEngineeringFormatter p = new PrecisionEngineeringFormatter();
			return String.Format(p,format,new object[]{num});
		}

		public static string FormatSci(double num, int NumSigFigs)
		{
			return FormatSci(true,num,NumSigFigs);
		}

		public static string FormatSci(double num, string PrecisionDigits)
		{
			return FormatSci(true,num,GetPrecisionDigits(PrecisionDigits));
		}

		public static int GetPrecisionDigits(string str)
		{
			int significantDigits = -3;

			if (str != null && str != "")
			{
				double d = Double.Parse(str);
				if (d==0)
					significantDigits = 0;
				else
					significantDigits = (int) Math.Log10(Math.Abs(d));
			}
			return significantDigits;
		}

		public static string FormatSci(bool UseEngineering,double num, int NumSigFigs)
		{
			if (UseEngineering)
			{
				PrecisionEngineeringFormatter p = new PrecisionEngineeringFormatter();
				string s = "{0:Pt"+NumSigFigs+"}";
				return String.Format(p,s,new object[]{num});
			}

			string s2 = String.Format(standardformat,num);

			Match m = reSci.Match(s2);
			if (!m.Success)
				throw new Exception("invalid scientific format " + num  + "\n");

			string isneg = m.Groups[1].Value;
			string digits = m.Groups[2].Value;
			string fracpart = m.Groups[3].Value;
			string exp = m.Groups[4].Value;

			int i = Int32.Parse(exp);
			int mod = i % 3;
			int offset = 0;
			if (mod < 0)
				offset = -(3+mod);
			else
				offset = -mod;

			int enginExp = i+offset;
			string num2;

			if (i==0)
			{
				num2 = num.ToString("0.0#############");
			}
			else
			{
				double base_ = num*Math.Pow(10,-i-offset);
			
				if (enginExp == 0)
					num2 = String.Format("{0:n3}",base_);
				else
					num2 = String.Format("{0:n3}",base_) + "e" + (i>0 ? "+" : "")+enginExp.ToString("#####0");
			}

			return num2;
		}

		public string PadString(string str,int length)
		{
			return str.PadRight(length,' ');
		}	

		public string WrapCode(string str)
		{
			return "<code>" + str + "</code>";
		}

		public double Evaluate(string str)
		{
			return Evaluate(str, false);
		}

		public double Evaluate(string str, bool TraceNode)
		{
			double lps;
			string str2 = SubstituteVars(str, TraceNode);
			Node n = mParser.Parse(str2);

			if (n == null) throw new Exception("Parser could not parse node: " +str 
				+ "\nsubst["+str2+"]");
			if (TraceNode) 
			{
				System.Diagnostics.Debug.IndentLevel++;
				AppDebug.Trace("Original Expression: " + str);
				AppDebug.Trace("Subst Expression: " + str2);
				AppDebug.Trace("MathNode: " + n.ToString());
				System.Diagnostics.Debug.IndentLevel--;
			}
			try
			{
				lps = sMathEvaluator.Evaluate(n);
			}
			catch (Exception e)
			{
				if (AppDebug.QuickTest) {
					lps = 1;
				}
				else
					throw new Exception("Error Evaluating Expression: " + str,e);
			}
			if (TraceNode) 
			{
				System.Diagnostics.Debug.IndentLevel++;
				AppDebug.Trace("Result: " + lps);
				System.Diagnostics.Debug.IndentLevel--;
			}
			return lps;
		}

		public bool IsVarDefined(string str)
		{
			return sMathEvaluator.IsVarDefined(str);
		}
		
		public double GetVar(string str)
		{
			return Evaluate(str);
		}

		// the default will be in the form "limitvarname = some string expression"
		public void DefaultVar(string Default)
		{
			Match m = reAssignment.Match(Default);
			if (!m.Success)
				throw new Exception("invalid compute expression\n");

			string limitVar = m.Groups[1].Value;
			string rightside = m.Groups[2].Value;

			if (sMathEvaluator[limitVar] == 0.0)
				sMathEvaluator[limitVar] = Evaluate(rightside);
		}
		
		public string SubstituteVars(string input)
		{
			// we don't want to say it changed every time, so create a temp variable to
			// capture the result of the private before throwing away, since present method is public.
			bool FooChanged = false;
			return SubstituteVars(input,false,ref FooChanged);
		}

		public string SubstituteVars(string input , bool TraceExpansion)
		{
			// we don't want to say it changed every time, so create a temp variable to
			// capture the result of the private before throwing away, since present method is public.
			bool FooChanged = false;
			return SubstituteVars(input,TraceExpansion,ref FooChanged);
		}

		public string SubstituteVars(string input , bool TraceExpansion, ref bool ThisChanged)
		{
			if (input == null || input == "")
				return input;

			string ret;

			Match m = rePercentSubst.Match(input);
			if (!m.Success)
			{
				Match m2 = reSTREQ.Match(input);
				if (m2.Success)
				{
					ThisChanged = true;
					string val1 = this.SubstituteVars(m2.Groups[3].Value,TraceExpansion);
					string val2 = this.SubstituteVars(m2.Groups[4].Value,TraceExpansion);
					string comparestring = "streq(" + val1 + "," + val2 + ")";
					string res = StrEq(val1,val2);  // returns parenthesized string
					if (TraceExpansion)
						AppDebug.TraceRelative(2,"Substituting "+comparestring+ "= "+ res);
					return this.SubstituteVars(
						this.SubstituteVars(m2.Groups[1].Value,TraceExpansion) +
						this.SubstituteVars(res,TraceExpansion) +
						this.SubstituteVars(m2.Groups[5].Value,TraceExpansion),
						TraceExpansion);
				}
			}
			else
			{
				string PreString = m.Groups[1].Value;
				string Test = m.Groups[4].Value;
				string ST_Value_string = m.Groups[2].Value;
				string ST_ExprString = m.Groups[3].Value ;
				ThisChanged = true;

				if (ST_Value_string.ToUpper().Equals("ST"))
				{
					double res = this.GetVar(ST_ExprString);
					ret = res.ToString("e");
				}
				else if (ST_Value_string.ToUpper().Equals("EV"))
				{
					double res = this.Evaluate(ST_ExprString);
					ret = res.ToString("e");
				}
				else if (ST_Value_string.ToUpper().Equals("CFG"))
				{
					ret = Config.GetInstance().GetVariable(ST_ExprString);
				}
				else if (ST_Value_string.ToUpper().Equals("STG"))
				{
					ret = Settings.GetInstance().GetSetting(ST_ExprString);
				}
				else if (ST_Value_string.ToUpper().Equals("FMT"))
				{
					string[] parts = ST_ExprString.Split(',');
					double a = this.Evaluate(parts[0]);
					ret = FormatSci(a,parts[1]);
				}
				else
				{
					AppDebug.Trace("Invalid % substitution string: "+ST_Value_string);
					return input;
				}
				return this.SubstituteVars(this.SubstituteVars(PreString)
						+ret
						+ this.SubstituteVars(Test)
						,TraceExpansion);
			}

			return input;
		
		}

		public string StrEq(string Str1, string Str2)
		{
			bool b = Str1.Trim() == Str2.Trim();
			AppDebug.Trace("Streq: Str1: "+ Str1+", Str2: " +Str2);
			AppDebug.TraceRelative(1,"Result: "+ b);
			return ( b ? "(1.0)" : "(0.0)" ); // MathExpr Parser requires double
		}

		public void SetVar(string var, string val)
		{
			AppDebug.Trace("Parsing assignment: "+var+"= "+ val);
			if (val.IndexOf("?") != -1) { //parse tolerance "?" to max float 
				SetVar(var, 9.99999e37);
				return; 
			}
			SetVar(var,Double.Parse(val));
		}

		public void SetVar(string var, double val)
		{
			sMathEvaluator[var] = (double)val;
			if (var == "ShowSiclErrors")
				Sicl.sReportErrors = val == 1;
		}

		public double DeltaMargin(double Value, double Min, double Max)
		{
			double ret;
			if (Value <= (Max + Min)/2.0)
				ret = Value - Min;
			else
				ret = Max - Value;
			return ret;
		}

		public double Margin(double Val, double Min, double Max)
		{
			if (Val <= Min) return Min-Val;
			if (Val < Max) return 0.0;

			// Otherwise:
			return Val - Max;
		}
		
		public double StringToDouble(string str)
		{
			return this.Evaluate(str);
		}

		public int StringToInt(string str)
		{
			return (int)this.Evaluate(str);
		}
	}
}
