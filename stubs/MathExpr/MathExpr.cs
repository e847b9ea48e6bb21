// Stand-in for the MathExpr expression library, whose source is not part of this project.
// It has exactly the members that TestStepLib.Evaluator (005_TestStepLib/src/TestStepLib/
// EvaluatorLib.cs) calls, and it hands the parsing and the evaluation of the expressions on to
// the NuGet package NCalcSync 7.4.0 (NCalc).
//
// What the expressions may hold (the test definitions' conditions, limits and computations):
//   numbers        12  0.5  .5  1.5e-9  1.500000e-009  9.99999E+37 (every number is a double;
//                  integer division does not truncate: 1/2 is 0.5)
//   variables      letters, digits and underscores, not starting with a digit (true, false
//                  and not are NCalc words, not names); names are case-sensitive. A variable
//                  that is not in the symbol table reads as 0 (IsVarDefined tells whether it
//                  is there): see the note at Evaluator.
//   arithmetic     + - * / % (remainder), unary - and +, ^ (power: 2^3 is 8; it is turned
//                  into NCalc's ** before parsing, because NCalc reads ^ as bitwise XOR),
//                  ** (power), parentheses. Power binds tighter than unary minus (-2^2 is -4)
//                  and is right-associative (2^3^2 is 512).
//   comparison     < > <= >= == = != <>   give 1 (true) or 0 (false)
//   logic          && || ! and or not     (any non-zero value is true) give 1 or 0
//   conditional    c ? a : b   and   if(c, a, b)
//   functions      the ones installed with SymbolTable.InstallFunction (one argument each),
//                  log(x) (natural logarithm) and round(x) (to even) with one argument, and
//                  NCalc's own functions, whatever the case of their names: abs, sqrt, exp,
//                  ln, log10, log(x, base), pow, min, max, ceiling, floor, round(x, digits),
//                  truncate, sign, sin, cos, tan, asin, acos, atan, ...
// A syntax error throws a FormatException from Parser.Parse; an unknown function, a wrong
// number of arguments or a result that is not a number throws an InvalidOperationException
// from Evaluator.Evaluate. Both messages quote the expression.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using NCalc;
using NCalc.Extensions;
using NCalc.Factories;
using NCalc.Handlers;
using NCalc.Visitors;

namespace MathExpr
{
	/// <summary>A function of one argument that expressions can call (SymbolTable.InstallFunction).</summary>
	public delegate double CustomFX(double x);

	/// <summary>The variables (name and double value) and the installed functions.</summary>
	public class SymbolTable
	{
		/// <summary>One variable; XmlSerializer saves and loads arrays of it.</summary>
		public class DoubleVal
		{
			public string Name;
			public double Value;
		}

		private readonly object mLock = new object();
		private readonly Dictionary<string, double> mVariables = new Dictionary<string, double>(StringComparer.Ordinal);
		private readonly Dictionary<string, CustomFX> mFunctions = new Dictionary<string, CustomFX>(StringComparer.OrdinalIgnoreCase);

		public SymbolTable()
		{
		}

		/// <summary>Makes fx callable in expressions as name(x). Function names ignore case.</summary>
		public void InstallFunction(string name, CustomFX fx)
		{
			CheckName(name, "function");
			if (fx == null)
				throw new ArgumentNullException("fx", "MathExpr: no function given for \"" + name + "\"");
			lock (mLock)
				mFunctions[name] = fx;
		}

		/// <summary>Defines the variable or changes its value.</summary>
		public void SetSymbolValue(string name, double value)
		{
			CheckName(name, "variable");
			lock (mLock)
				mVariables[name] = value;
		}

		/// <summary>
		/// All variables (not the functions), sorted by name. Setting it replaces all variables
		/// with the given ones (null leaves none).
		/// </summary>
		public DoubleVal[] AllSymbols
		{
			get
			{
				lock (mLock)
				{
					List<string> names = new List<string>(mVariables.Keys);
					names.Sort(StringComparer.Ordinal);
					DoubleVal[] all = new DoubleVal[names.Count];
					for (int i = 0; i < names.Count; i++)
					{
						all[i] = new DoubleVal();
						all[i].Name = names[i];
						all[i].Value = mVariables[names[i]];
					}
					return all;
				}
			}
			set
			{
				if (value != null)
					foreach (DoubleVal dv in value)
					{
						if (dv == null)
							throw new ArgumentException("MathExpr: AllSymbols holds an empty entry");
						CheckName(dv.Name, "variable");
					}
				lock (mLock)
				{
					mVariables.Clear();
					if (value != null)
						foreach (DoubleVal dv in value)
							mVariables[dv.Name] = dv.Value;
				}
			}
		}

		internal bool TryGetValue(string name, out double value)
		{
			lock (mLock)
				return mVariables.TryGetValue(name, out value);
		}

		internal bool IsDefined(string name)
		{
			lock (mLock)
				return mVariables.ContainsKey(name);
		}

		internal CustomFX GetFunction(string name)
		{
			CustomFX fx;
			lock (mLock)
				return mFunctions.TryGetValue(name, out fx) ? fx : null;
		}

		private static void CheckName(string name, string what)
		{
			if (name == null || name.Trim().Length == 0)
				throw new ArgumentException("MathExpr: a " + what + " needs a name");
		}
	}

	/// <summary>A parsed expression (an NCalc expression tree).</summary>
	public class Node
	{
		internal readonly string Text;
		internal readonly LogicalExpression Tree;

		internal Node(string text, LogicalExpression tree)
		{
			Text = text;
			Tree = tree;
		}

		/// <summary>The expression as NCalc understood it, with its grouping shown.</summary>
		public override string ToString()
		{
			try
			{
				return LogicalExpressionExtensions.ToExpressionString(Tree);
			}
			catch (Exception)
			{
				return Text;
			}
		}
	}

	/// <summary>Turns expression text into a Node (NCalc's parser does the work).</summary>
	public class Parser
	{
		public Parser()
		{
		}

		/// <summary>Parses the expression; a syntax error throws a FormatException.</summary>
		public Node Parse(string expression)
		{
			if (expression == null || expression.Trim().Length == 0)
				throw new FormatException("MathExpr: the expression is empty");

			string ncalcText = PowerToNCalc(expression);
			LogicalExpression tree;
			try
			{
				tree = LogicalExpressionFactory.Create(ncalcText, new LogicalExpressionParserOptions(),
					CultureInfo.InvariantCulture, CancellationToken.None);
			}
			catch (Exception e)
			{
				throw new FormatException("MathExpr: syntax error in the expression \"" + expression + "\": " + e.Message, e);
			}
			if (tree == null)
				throw new FormatException("MathExpr: syntax error in the expression \"" + expression + "\"");
			return new Node(expression, tree.Accept(new IntegersToDoubles()));
		}

		// '^' is power here and bitwise XOR in NCalc: write it as NCalc's power operator '**'.
		// Text in quotes, [..] or {..} (NCalc's strings and bracketed names) stays as it is.
		private static string PowerToNCalc(string text)
		{
			if (text.IndexOf('^') < 0)
				return text;
			StringBuilder sb = new StringBuilder(text.Length + 8);
			char close = '\0';
			foreach (char c in text)
			{
				if (close != '\0')
				{
					if (c == close)
						close = '\0';
					sb.Append(c);
				}
				else if (c == '\'' || c == '"')
				{
					close = c;
					sb.Append(c);
				}
				else if (c == '[')
				{
					close = ']';
					sb.Append(c);
				}
				else if (c == '{')
				{
					close = '}';
					sb.Append(c);
				}
				else if (c == '^')
					sb.Append("**");
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		// Every number is a double, as in MathExpr: NCalc would otherwise compute whole numbers
		// as Int32 (100000*100000 overflows, 7%2 stays integer).
		private sealed class IntegersToDoubles : ILogicalExpressionVisitor<LogicalExpression>
		{
			public LogicalExpression Visit(TernaryExpression e)
			{
				return new TernaryExpression(e.LeftExpression.Accept(this), e.MiddleExpression.Accept(this),
					e.RightExpression.Accept(this));
			}

			public LogicalExpression Visit(BinaryExpression e)
			{
				return new BinaryExpression(e.Type, e.LeftExpression.Accept(this), e.RightExpression.Accept(this));
			}

			public LogicalExpression Visit(UnaryExpression e)
			{
				return new UnaryExpression(e.Type, e.Expression.Accept(this));
			}

			public LogicalExpression Visit(ValueExpression e)
			{
				if (e.Type == NCalc.ValueType.Integer)
					return new ValueExpression(Convert.ToDouble(e.Value, CultureInfo.InvariantCulture));
				return e;
			}

			public LogicalExpression Visit(Function f)
			{
				return new Function(f.Identifier, (LogicalExpressionList)f.Parameters.Accept(this));
			}

			public LogicalExpression Visit(Identifier i)
			{
				return i;
			}

			public LogicalExpression Visit(LogicalExpressionList list)
			{
				List<LogicalExpression> items = new List<LogicalExpression>(list.Count);
				for (int i = 0; i < list.Count; i++)
					items.Add(list[i].Accept(this));
				return new LogicalExpressionList(items);
			}
		}
	}

	/// <summary>
	/// Evaluates Nodes with the variables and functions of one SymbolTable (NCalc evaluates).
	/// A variable that is not in the table reads as 0, both in an expression and through the
	/// indexer: EvaluatorLib's callers rely on it (StepList and TestStepContainer read
	/// Reserved_ReturnStepFlag, Reserved_BreakStepFlag and Reserved_ContinueStepFlag on every
	/// step before any step has set them; DefaultVar sets a variable when it reads 0).
	/// </summary>
	public class Evaluator
	{
		private const ExpressionOptions Options =
			ExpressionOptions.AllowBooleanCalculation        // true + 1, (a<b)*2: booleans count as 1/0
			| ExpressionOptions.IgnoreCaseAtBuiltInFunctions  // abs, sqrt, min ... as well as Abs, Sqrt, Min
			| ExpressionOptions.NoCache;

		private readonly SymbolTable mSymbols;

		public Evaluator(SymbolTable symbols)
		{
			if (symbols == null)
				throw new ArgumentNullException("symbols", "MathExpr: an Evaluator needs a SymbolTable");
			mSymbols = symbols;
		}

		/// <summary>The value of the expression; comparisons and logic give 1 or 0.</summary>
		public double Evaluate(Node node)
		{
			if (node == null)
				throw new ArgumentNullException("node", "MathExpr: no expression to evaluate");

			Expression expression = new Expression(node.Tree, ExpressionConfiguration.FromOptions(Options), null,
				CultureInfo.InvariantCulture, null);
			expression.EvaluateParameter += OnParameter;
			expression.EvaluateFunction += OnFunction;

			object result;
			try
			{
				result = expression.Evaluate();
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("MathExpr: cannot evaluate the expression \"" + node.Text + "\": "
					+ e.Message, e);
			}
			return ToDouble(result, node.Text);
		}

		/// <summary>The variable's value (0 when it is not defined); setting it defines it.</summary>
		public double this[string name]
		{
			get
			{
				double value;
				return name != null && mSymbols.TryGetValue(name, out value) ? value : 0.0;
			}
			set
			{
				mSymbols.SetSymbolValue(name, value);
			}
		}

		public bool IsVarDefined(string name)
		{
			return name != null && mSymbols.IsDefined(name);
		}

		private void OnParameter(string name, ParameterEventArgs args)
		{
			double value;
			args.Result = mSymbols.TryGetValue(name, out value) ? value : 0.0;
		}

		private void OnFunction(string name, FunctionEventArgs args)
		{
			FunctionData parameters = args.Parameters;
			CustomFX fx = mSymbols.GetFunction(name);
			if (fx != null)
			{
				if (parameters.Count != 1)
					throw new InvalidOperationException("the function " + name + " takes 1 argument, not "
						+ parameters.Count);
				args.Result = fx(ToDouble(parameters.Evaluate(0), name + "'s argument"));
				return;
			}
			// One-argument forms that NCalc lacks (its Log and Round take two arguments).
			if (parameters.Count == 1 && string.Equals(name, "log", StringComparison.OrdinalIgnoreCase))
				args.Result = Math.Log(ToDouble(parameters.Evaluate(0), name + "'s argument"));
			else if (parameters.Count == 1 && string.Equals(name, "round", StringComparison.OrdinalIgnoreCase))
				args.Result = Math.Round(ToDouble(parameters.Evaluate(0), name + "'s argument"));
			// Anything else is left to NCalc's built-in functions (unknown names throw there).
		}

		private static double ToDouble(object value, string what)
		{
			if (value is double)
				return (double)value;
			if (value is bool)
				return (bool)value ? 1.0 : 0.0;
			if (value is float || value is decimal || value is int || value is long || value is short
				|| value is byte || value is sbyte || value is uint || value is ulong || value is ushort)
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			throw new InvalidOperationException("MathExpr: \"" + what + "\" does not give a number but "
				+ (value == null ? "nothing" : "'" + value + "' (" + value.GetType().Name + ")"));
		}
	}
}
