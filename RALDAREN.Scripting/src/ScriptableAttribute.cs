/*
 * Marks methods and properties with an optional name and description; overrides in derived classes
 * also report it.
 */
using System;

namespace RALDAREN.Scripting
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
	public class ScriptableAttribute : Attribute
	{
    #region Variable binding and accesors
    string _name;
    string _description;
    #endregion

    #region Accesors

    /// <summary>
    /// Left null unless set where the attribute is applied.
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }
    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }

    #endregion
  }
}
