using System;

namespace RALDAREN.Scripting.Python
{
    /// <summary>
    /// Optionally give your custom parameter class names to match your C# object's ScriptableAttribute names.
    /// This is helpful when you have many methods with attribute names that match overloaded C# methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PythonParameterProviderAttribute : Attribute
    {
        private string[] _names;
        private string[] _types;

        // Take strings formatted in the form of:
        // "name-1 : type-1[, name-n : type-n]"
        // Note that parameter names should match the names given to your C# methods' ScriptableParameterAttributes.
        public PythonParameterProviderAttribute(string names_and_types)
        {
            string[] name_and_type_array = names_and_types.Split(',');
            _names = new string[name_and_type_array.Length];
            _types = new string[name_and_type_array.Length];

            for (int i = 0; i < name_and_type_array.Length; i++)
            {
                string[] this_parameter = name_and_type_array[i].Split(':');
                _names[i] = this_parameter[0].Trim();
                _types[i] = this_parameter[1].Trim();
            }
        }

        public string[] Names { get { return _names; } }
        public string[] Types { get { return _types; } }
    }
}
