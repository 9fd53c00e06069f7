/*
 * Keeps IScriptable objects keyed by name and keeps each object's Name equal to its key. Add
 * assigns a generated unique name, Rename moves the entry to a new key, and Remove deletes it by
 * its current name.
 */
using System;
using System.Collections;

namespace RALDAREN.Scripting
{
	/// <summary>
	/// Summary description for ScriptObjectDictionary.
	/// </summary>
	public class ScriptObjectDictionary : DictionaryBase
	{
		#region Constructors
		public ScriptObjectDictionary()
		{		
		}
		#endregion

		#region Public Members
		/// <summary>
		/// Returns null when the name is absent or the stored value is not IScriptable.
		/// </summary>
		public IScriptable this[string name]
		{
			get
			{
				return Dictionary[name] as IScriptable;
			}
		}

		/// <summary>
		/// Tries the base name followed by 1, 2, 3 and so on, and takes the first free one: with
		/// "obj1" already present, base "obj" yields "obj2". The object's Name is overwritten with
		/// the generated key. A null or empty base name throws ArgumentException.
		/// </summary>
		public void Add(IScriptable value, string base_name)
		{
			if(base_name != null && !string.Empty.Equals(base_name))
			{
				string temp;
				for(int i=1; i <= int.MaxValue; i++)	// will never reach end, but checking anyway
				{
					temp = string.Format("{0}{1}", base_name, i);
					if( !Dictionary.Contains(temp))
					{
						value.Name = temp;
						Dictionary.Add(temp, value);
						return;
					}
				}
				throw new ArgumentException("Key already exists in this dictionary.");
			}
			throw new ArgumentException("Base name is not a valid string.");
		}

		/// <summary>
		/// The entry is removed under the old Name before Name changes, because the key is read
		/// from Name. Throws if the current name is not a key or the new name is already taken.
		/// </summary>
		public void Rename(IScriptable value, string new_name)
		{
			if(Dictionary.Contains(value.Name))
			{
				if( !Dictionary.Contains(new_name))
				{
					Dictionary.Remove(value.Name);
					value.Name = new_name;
					Dictionary.Add(new_name, value);
					return;
				}
				throw new ArgumentException("Key already exists in this dictionary.");
			}
			throw new ArgumentException("The original key does not exist in this dictionary.");
		}

		/// <summary>
		/// Looks the entry up by value.Name and does not check that the stored object is this same
		/// instance.
		/// </summary>
		public void Remove(IScriptable value)
		{
			if(Dictionary.Contains(value.Name))
			{
				Dictionary.Remove(value.Name);
				return;
			}
			throw new ArgumentException("This item does not exist in this dictionary.");
		}
		#endregion
	}
}
