/*
 * Stores variable values as doubles keyed by name. Add accepts only names that fit the identifier
 * pattern, stores them trimmed, and reports a duplicate as ExpressionException. The indexer setter
 * skips both checks and creates or overwrites an entry.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace RALDAREN.Scripting.Expression
{
	public class VariableDictionary : DictionaryBase
	{
		#region Constructors
		static VariableDictionary()
		{
			_re_var = new Regex(_var);
		}

		public VariableDictionary()
		{
		}
		#endregion

		#region Public Members
		public ICollection Keys
		{
			get
			{
				return Dictionary.Keys;
			}
		}

		/// <summary>
		/// Reading an absent name unboxes null and throws NullReferenceException.
		/// </summary>
		public double this[string key]
		{
			get
			{
				return (double)Dictionary[key];
			}
			set
			{
				Dictionary[key] = value;
			}
		}

		public void Remove(string key)
		{
			Dictionary.Remove(key);
		}

		public bool Contains(string key)
		{
			return Dictionary.Contains(key);
		}

		/// <summary>
		/// " rate " is stored as "rate"; "2x" is rejected. The pattern check runs on the untrimmed
		/// key, and its \s* allows the spaces.
		/// </summary>
		public void Add(string key, double value)
		{
			if(_re_var.IsMatch(key))
			{
				try
				{
					Dictionary.Add(key.Trim(), value);
				}
				catch(ArgumentException exc)
				{
					throw new ExpressionException("The variable \"" + key + "\" already exists. Please use a different name.", exc);
				}
			}
			else
				throw new ExpressionException("Invalid variable name format for \"" + key + "\"");
		}
		#endregion

		#region Private Statics
		/// <summary>
		/// Same identifier pattern that ExpressionEvaluator.CheckVariableName uses.
		/// </summary>
		private const string _var = @"^\s*[a-zA-Z_]+\w*\s*$";

		private static Regex _re_var;
		#endregion
	}
}
