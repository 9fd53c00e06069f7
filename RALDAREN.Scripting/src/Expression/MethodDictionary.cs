/*
 * Holds the delegates that ExpressionEvaluator calls by name. Add reports a duplicate name as
 * ExpressionException, the indexer setter overwrites, and the getter returns null for an absent
 * name. Names are not checked here.
 */
using System;
using System.Collections;

namespace RALDAREN.Scripting.Expression
{
	public class MethodDictionary : DictionaryBase
	{
		#region Public Members
		public ICollection Keys
		{
			get
			{
				return Dictionary.Keys;
			}
		}

		public Delegate this[string key]
		{
			get
			{
				return Dictionary[key] as Delegate;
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

		public void Add(string key, Delegate value)
		{
			try
			{
				Dictionary.Add(key, value);
			}
			catch(ArgumentException exc)
			{
				throw new ExpressionException("The method \"" + key + "\" already exists. Please use a different name.", exc);
			}
		}
		#endregion
	}
}
