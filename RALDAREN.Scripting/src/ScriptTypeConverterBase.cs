namespace RALDAREN.Scripting
{
	/// <summary>
	/// Provides the base class for a type converter that converts between string
	/// values and instances of another type. The purpose is to allow a class that
	/// derives from ScriptRunner to provide its own conversion functions for user
	/// defined parameters.
	/// </summary>
	public abstract class ScriptTypeConverterBase
	{
		/// <summary>
		/// Converts from a string type to a value of object type.
		/// </summary>
		public abstract object FromString(string s, ScriptParameterType type_id);

		/// <summary>
		/// Converts from an object to a string type.
		/// </summary>
		public abstract string ToString(object obj, ScriptParameterType type_id);
		
		/// <summary>
		/// Used to convert a string value to an object value when the value
		/// type specified in the source document cannot be parsed. This may
		/// happen when the source document is parsed. The base class
		/// implementation simply returns the string as is. Primarily used in
		/// situations when the document type information isn't as complete as
		/// one might hope, such as reading from an ordinary .ini file.
		/// </summary>
		protected virtual object FromString(string s)
		{
			return s;
		}

		/// <summary>
		/// Converts a value of object type to a string type without type
		/// information. In this case, the base class implementation simply
		/// returns the result of calling the ToString() method of the object.
		/// </summary>
		protected virtual string ToString(object obj)
		{
			return obj.ToString();
		}
	
	}
}
