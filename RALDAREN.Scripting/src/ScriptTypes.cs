/*
 * Maps between ScriptParameterType values, .NET full type names and script type names using three
 * parallel static tables that the static constructor fills once. Lookups by name scan a table in
 * order and return the first entry that the input starts with, adding the Array flag when the
 * input ends in "[]". Names with no match become Custom. The reverse lookup strips the Array flag,
 * finds the exact value and appends "[]" again.
 */
using System;
namespace RALDAREN.Scripting
{
	/// <summary>
	/// Summary description for ScriptTypes.
	/// </summary>
	internal class ScriptTypes
	{
		#region Constructors
		/// <summary>
		/// The three arrays are parallel: index i in each describes the same type. Adding a type
		/// means inserting it at the same index in all three, or lookups return the wrong partner.
		/// </summary>
		static ScriptTypes()
		{
			// set up table parametertype <-> programming name <-> scripting_name
			_values = new ScriptParameterType[]{
				ScriptParameterType.Void,			// typedef void
				ScriptParameterType.Bool,			// typeof(System.Boolean)
				ScriptParameterType.Byte,			// typeof(System.Byte)
				ScriptParameterType.Char,			// typeof(System.Char)
				ScriptParameterType.Double,			// typeof(System.Double)
				ScriptParameterType.Float,			// typeof(System.Single)
				ScriptParameterType.Int,			// typeof(System.Int32)
				ScriptParameterType.Long,			// typeof(System.Int64)
				ScriptParameterType.Short,			// typeof(System.Int16)
				ScriptParameterType.UInt,			// typeof(System.UInt32)
				ScriptParameterType.ULong,			// typeof(System.UInt64)
				ScriptParameterType.UShort,			// typeof(System.UInt16)
				ScriptParameterType.String			// typeof(System.String)
			};
			_prog_names = new string[] {
									   "System.Void",
									   "System.Boolean",
									   "System.Byte",
									   "System.Char",
									   "System.Double",
									   "System.Single",
									   "System.Int32",
									   "System.Int64",
									   "System.Int16",
									   "System.UInt32",
									   "System.UInt64",
									   "System.UInt16",
									   "System.String"
								   };
			_script_names = new string[] {
									   "void",
									   "bool",
									   "byte",
									   "char",
									   "double",
									   "float",
									   "int",
									   "long",
									   "short",
									   "uint",
									   "ulong",
									   "ushort",
									   "string"
								   };
		}
		#endregion

		#region Private Statics
		/// <summary>
		/// Flag values indexed in step with _prog_names and _script_names; GetScriptName searches
		/// this array for an exact match.
		/// </summary>
		private static ScriptParameterType[] _values;
		private static string[] _prog_names;
		private static string[] _script_names;
		#endregion

		#region Internal Methods
		/// <summary>
		/// Matching is by prefix and the first hit wins, so any name beginning with a table entry
		/// maps to it. For example, "double[]" sets the Array flag and matches "double" at index 4,
		/// giving Double | Array, while "Foo" gives Custom.
		/// </summary>
		internal static ScriptParameterType GetScriptTypeFromScript(string script_name)
		{
			// The literal 0 converts implicitly to the enum, so non-array names add no flag.
			ScriptParameterType array_flag = (script_name.EndsWith("[]") ? ScriptParameterType.Array : 0);
		
			for(int i=0; i<_script_names.Length; i++)
				if(script_name.StartsWith(_script_names[i]))
					return _values[i] | array_flag;
			
			return ScriptParameterType.Custom | array_flag;
		}

		/// <summary>
		/// Same prefix scan over .NET names: "System.Int32[]" matches "System.Int32" and gives Int
		/// | Array.
		/// </summary>
		internal static ScriptParameterType GetScriptTypeFromProgram(string prog_name)
		{
			ScriptParameterType array_flag = (prog_name.EndsWith("[]") ? ScriptParameterType.Array : 0);
		
			for(int i=0; i<_prog_names.Length; i++)
				if(prog_name.StartsWith(_prog_names[i]))
					return _values[i] | array_flag;
			
			return ScriptParameterType.Custom | array_flag;
		}

		/// <summary>
		/// An array type's FullName ends in "[]" (int[] is "System.Int32[]"), so array types get
		/// the Array flag here.
		/// </summary>
		internal static ScriptParameterType GetScriptType(Type type)
		{
			return GetScriptTypeFromProgram(type.FullName);
		}

		/// <summary>
		/// The Array flag is cleared with XOR only after it is known to be set, and the rest must
		/// equal a table entry exactly. Int | Array gives "int[]"; Custom, or a flag combination
		/// not in the table, gives "custom".
		/// </summary>
		internal static string GetScriptName(ScriptParameterType type)
		{
			string array_suffix;
			if((type & ScriptParameterType.Array) != 0)
			{
				type ^= ScriptParameterType.Array;
				array_suffix = "[]";
			}
			else array_suffix = "";
		
			for(int i=0; i<_values.Length; i++)
				if(_values[i] == type)
					return _script_names[i] + array_suffix;		// return _script_names

			return "custom" + array_suffix;
		}
		#endregion
	}
}
