/*
 * Evaluates arithmetic by rewriting the string with regular expressions until it is a single
 * number. Variables are first replaced by their values. Each pass then unwraps parenthesised
 * numbers and folds sign pairs, and reduces ^, then * and /, then + and -, then registered
 * function calls, each replaced by its result as text. A pass that changes nothing ends in an
 * ExpressionException. Numbers are matched using the decimal separator of the culture current when
 * the type was initialised.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Text.RegularExpressions;

namespace RALDAREN.Scripting.Expression
{
	public sealed class ExpressionEvaluator
	{
		#region Constructors
		static ExpressionEvaluator()
		{
			_dec = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

			// Group 1 takes a whole number: an optional sign, digits with an optional separator
			// and fraction, or a separator followed by digits, then an optional exponent, such as
			// "-3", "2.5", ".5" or "1e-3". The sign is taken only where it cannot be an operator,
			// that is not after a digit, separator or ")" and spaces, so "1+8/4" keeps its "+".
			// In the binary patterns below this puts the left operand in group 1, the operator in
			// group 2 and the right operand in group 3.
			_num = @"((?:(?:(?:(?<![\d\" + _dec + @")]\s*)[-+])?\d+\" + _dec + @"?\d*)|(?:(?:(?<![\d\" + _dec + @")]\s*)[-+])?\" + _dec + @"{1}\d+))(?:[Ee]+[-+]*\d+)?)";
			_var = @"^\s*[a-zA-Z_]+\w*\s*$";

			_re_var = new Regex(_var);

			// Each binary pattern reduces a pair only where no operator binding at least as tightly
			// stands before it and none binding tighter stands after it, a sign allowed between, so
			// "1+2*(3+4)" waits for the parenthesis and "10-4-3" goes left to right. A match never
			// begins or ends inside a number or a name.
			_re_add_sub = new Regex(@"(?<![-+*/^]\s*|[\w\" + _dec + @"])" + _num + @"\s*([-+])\s*" + _num + @"(?!\s*[*/^]|[\w\" + _dec + @"])");
			_re_mul_div = new Regex(@"(?<![*/^]\s*[-+]?\s*|[\w\" + _dec + @"])" + _num + @"\s*([/*])\s*" + _num + @"(?!\s*\^|[\w\" + _dec + @"])");
			_re_power = new Regex(@"(?<!\^\s*[-+]?\s*|[\w\" + _dec + @"])" + _num + @"\s*(\^)\s*" + _num);
			// "3*+2" becomes "3*2", and below "5--2" becomes "5+2", so at most one sign remains in
			// front of each number. A "--" before a base raised to a power waits, so "1--2^2" takes
			// "-2" whole as the base and folds the sign of the result on the next pass.
			_re_plus = new Regex(@"([-+/*^])\s*\+");
			_re_minus = new Regex(@"\-\s*\-(?![\d\" + _dec + @"]*(?:[Ee]+[-+]*\d+)?\s*\^)");
			// The lookbehind skips parentheses preceded by a letter or digit, so "(3)" becomes "3"
			// but "f(3)" is kept for the method pattern.
			_re_par = new Regex(@"(?<![A-Za-z0-9])\(\s*" + _num + @"\s*\)");
			_re_num = new Regex(@"^\s*" + _num + @"\s*$");
		}

		public ExpressionEvaluator()
		{
			_variables = new VariableDictionary();
			_methods = new MethodDictionary();
		}
		#endregion

		#region Public Members
		public VariableDictionary Variables
		{
			get
			{
				return _variables;
			}
		}

		public MethodDictionary Methods
		{
			get
			{
				return _methods;
			}
		}
		#endregion

		#region Public Statics
		/// <summary>
		/// Trace for "2*(3+4)": the first pass reduces "3+4", giving "2*(7)"; the second unwraps it
		/// to "2*7" and then "14", which matches _re_num and is returned. The variable and method
		/// patterns are rebuilt on every call, so changes to the dictionaries apply to the next
		/// evaluation.
		/// </summary>
		public double Evaluate(string expr)
		{
			string prev_expr, orig_expr;
			Regex method_regex = null;

			try
			{
				orig_expr = expr;

				if(_methods.Count > 0)
					method_regex = _GetMethods(_methods);

				if(_variables.Count > 0)
					expr = _GetVariables(_variables).Replace(expr, new MatchEvaluator( _ReplaceVariable ));

				while(!_re_num.IsMatch(expr))
				{
					prev_expr = expr;
					expr = _re_par.Replace(expr, "$1");

					// remove double operators to simplify
					expr = _re_minus.Replace(expr, "+");
					expr = _re_plus.Replace(expr, "$1");

					while(_re_power.IsMatch(expr)) expr = _re_power.Replace(expr, new MatchEvaluator( _DoPower ));
					while(_re_mul_div.IsMatch(expr)) expr = _re_mul_div.Replace(expr, new MatchEvaluator( _DoMulDiv ));
					while(_re_add_sub.IsMatch(expr)) expr = _re_add_sub.Replace(expr, new MatchEvaluator( _DoAddSub ));
					if(method_regex != null)
						while(method_regex.IsMatch(expr)) expr = method_regex.Replace(expr, new MatchEvaluator( _DoMethod ));

					// No change in a whole pass means nothing more can reduce, for example an
					// unknown name in "y+1".
					if(prev_expr.Equals(expr))
						throw new ExpressionException("Cannot resolve expression \"" + orig_expr + "\". Please check variable names and operators (^*/+-).");
				}

				return Convert.ToDouble(expr);
			}
			catch(ExpressionException exc)
			{
				throw exc;
			}
			catch(Exception exc)
			{
				throw new ExpressionException(exc.Message, exc);
			}
		}

		/// <summary>
		/// Group 1 is the function name, group 2 collects every argument followed by a comma and
		/// group 3 holds the last one, so "max(1, 4)" passes 1 and 4 as doubles. DynamicInvoke
		/// needs the delegate's parameters to accept that many doubles, and the result is turned
		/// back into text.
		/// </summary>
		private string _DoMethod(Match m)
		{
			ArrayList args = new ArrayList();
			Group g;
			string method_name = m.Groups[1].Value;

			g = m.Groups[2];
			for(int i=0; i<g.Captures.Count; i++)
				args.Add(Convert.ToDouble(g.Captures[i].Value));

			g = m.Groups[3];
			for(int i=0; i<g.Captures.Count; i++)
				args.Add(Convert.ToDouble(g.Captures[i].Value));

			return _methods[_GetKey(_methods, method_name)].DynamicInvoke((object[])args.ToArray(typeof(object))).ToString();
		}

		private string _ReplaceVariable(Match m)
		{
			string var_name = m.Groups[1].Value;

			return _variables[_GetKey(_variables, var_name)].ToString();
		}

		/// <summary>
		/// Accepts a letter or underscore followed by word characters, with surrounding whitespace
		/// allowed.
		/// </summary>
		public static bool CheckVariableName(string name)
		{
			return _re_var.IsMatch(name);
		}
		#endregion

		#region Private Statics
		/// <summary>
		/// Joins the names with "|" into one alternation, in the dictionary's enumeration order,
		/// and matches whole names only without regard to case, so "x" is not replaced in "max".
		/// </summary>
		private static Regex _GetVariables(IDictionary dict)
		{
			string variables = string.Empty;
			foreach(string name in dict.Keys)
				variables += name + @"|";
			variables = variables.TrimEnd(new char[]{'|'});

			return new Regex(@"\b(" + variables + @")\b", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Gives the key that a pattern matched without regard to case, the exact one first.
		/// </summary>
		private static string _GetKey(IDictionary dict, string name)
		{
			if(!dict.Contains(name))
				foreach(string key in dict.Keys)
					if(string.Compare(key, name, true, CultureInfo.InvariantCulture) == 0)
						return key;
			return name;
		}

		/// <summary>
		/// Matches a registered name followed by a parenthesised, comma-separated list of literal
		/// numbers; calls whose arguments still contain operators wait for a later pass.
		/// </summary>
		private static Regex _GetMethods(IDictionary dict)
		{
			string methods = string.Empty;
			foreach(string name in dict.Keys)
				methods += name + @"|";
			methods = methods.TrimEnd(new char[]{'|'});

			return new Regex( @"(" + methods + @")\((?:\s*" + _num + @"\s*,)*\s*" + _num + @"\s*\)", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// The leftmost match is reduced first, so "2^3^2" becomes "8^2" and then "64".
		/// </summary>
		private static string _DoPower(Match m)
		{
			double x = Convert.ToDouble(m.Groups[1].Value);
			double y = Convert.ToDouble(m.Groups[3].Value);

			return Math.Pow(x,y).ToString();
		}

		/// <summary>
		/// Any operator other than "+" subtracts.
		/// </summary>
		private static string _DoAddSub(Match m)
		{
			double x = Convert.ToDouble(m.Groups[1].Value);
			double y = Convert.ToDouble(m.Groups[3].Value);
		
			switch(m.Groups[2].Value)
			{
				case "+" :
					return (x + y).ToString();
				default:
					return (x - y).ToString();
			}
		}

		/// <summary>
		/// Any operator other than "*" divides.
		/// </summary>
		private static string _DoMulDiv(Match m)
		{
			double x = Convert.ToDouble(m.Groups[1].Value);
			double y = Convert.ToDouble(m.Groups[3].Value);
		
			switch(m.Groups[2].Value)
			{
				case "*" :
					return (x * y).ToString();
				default:
					return (x / y).ToString();
			}
		}
		#endregion

		#region Private Members
		private VariableDictionary _variables;
		private MethodDictionary _methods;
		#endregion

		#region Regex Statics
		private static Regex _re_var;
		private static Regex _re_add_sub;
		private static Regex _re_mul_div;
		private static Regex _re_power;
		private static Regex _re_plus;
		private static Regex _re_minus;
		private static Regex _re_par;
		private static Regex _re_num;

		private static string _num, _var, _dec;
		#endregion
	}
}
