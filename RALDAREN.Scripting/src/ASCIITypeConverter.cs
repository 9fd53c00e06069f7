/*
 * Converts script parameters between text and typed .NET values in both directions, for the
 * element types named by ScriptParameterType. FromString and ToString first strip the Array flag
 * from the type id, then send the work to one private helper per element type. Arrays travel as
 * comma-separated lists, so "1,2,3" with Int|Array becomes an int[] of three items, and that array
 * formats back to the same text. Every element is parsed or formatted with XmlConvert, which uses
 * culture-invariant XML Schema forms instead of the current locale. Any exception raised inside
 * either public method is rethrown as a ScriptException whose code follows the original exception
 * type, with the original kept as the inner exception.
 */
using System;
using System.Xml;

namespace RALDAREN.Scripting
{
  /// <summary>
  /// Overrides the base converter's typed conversions; each element type below has a parsing helper
  /// and a formatting helper, and each helper has a scalar branch and an array branch.
  /// </summary>
  public class ASCIITypeConverter : ScriptTypeConverterBase
  {
    /// <summary>
    /// Returns a boxed scalar or a typed array, depending on the Array flag; s must not be null.
    /// Example: "7,8" with Short|Array returns short[] {7, 8}, while the same text with Short alone
    /// fails inside XmlConvert and surfaces as a Format ScriptException.
    /// </summary>
    public override object FromString(string s, ScriptParameterType type_id)
    {
      try
      {
        // Check sanity
        if (s == null) { throw new ArgumentNullException(); }

        // Decipher is_array flag
        bool is_array = ((type_id & ScriptParameterType.Array) != 0);
        // Clearing the bit with XOR is correct only because is_array proved it was set; leaving it
        // set would make the switch below miss every case and fall to the default branch.
        if (is_array) { type_id ^= ScriptParameterType.Array; }

        object parameter;
        // Every helper returns object, so scalar results come back boxed and array results come
        // back as typed arrays.
        switch (type_id)
        {
          case ScriptParameterType.Bool:
            { parameter = _FromStringToBool(s, is_array); } break;
          case ScriptParameterType.Byte:
            { parameter = _FromStringToByte(s, is_array); } break;
          case ScriptParameterType.Char:
            { parameter = _FromStringToChar(s, is_array); } break;
          case ScriptParameterType.Double:
            { parameter = _FromStringToDouble(s, is_array); } break;
          case ScriptParameterType.Float:
            { parameter = _FromStringToFloat(s, is_array); } break;
          case ScriptParameterType.Int:
            { parameter = _FromStringToInt(s, is_array); } break;
          case ScriptParameterType.Long:
            { parameter = _FromStringToLong(s, is_array); } break;
          case ScriptParameterType.Short:
            { parameter = _FromStringToShort(s, is_array); } break;
          case ScriptParameterType.UInt:
            { parameter = _FromStringToUInt(s, is_array); } break;
          case ScriptParameterType.ULong:
            { parameter = _FromStringToULong(s, is_array); } break;
          case ScriptParameterType.UShort:
            { parameter = _FromStringToUShort(s, is_array); } break;
          case ScriptParameterType.String:
            { parameter = _FromStringToString(s, is_array); } break;
          // Type ids not listed above go to the one-argument FromString overload; is_array is not
          // passed on to it.
          default:
            { parameter = FromString(s); } break;
        }

        return parameter;
      }
      catch (ArgumentNullException e)
      {
        // Reached for a null s, and also for any ArgumentNullException thrown by a helper.
        throw new ScriptException(ScriptExceptionCode.ArgumentNull, "Exception: Cannot convert null parameter.", e);
      }
      catch (FormatException e)
      {
        // XmlConvert throws FormatException for text it cannot read, for example "abc" as Int, or
        // " b" as a Char element, because a char must be exactly one character and is not trimmed.
        throw new ScriptException(ScriptExceptionCode.Format, "Exception: Parameter is not in correct format.", e);
      }
      catch (OverflowException e)
      {
        // Values outside the target range end up here, for example "256" as Byte, or "-1" as UInt,
        // since unsigned parsing rejects negative numbers.
        throw new ScriptException(ScriptExceptionCode.Overflow, "Exception: Parameter conversion resulted in overflow.", e);
      }
      catch (Exception e)
      {
        // Any other failure is wrapped with the Unknown code, so every failure inside the try
        // reaches the caller as a ScriptException.
        throw new ScriptException(ScriptExceptionCode.Unknown, e);
      }
    }

    /// <summary>
    /// The reverse of FromString: obj must not be null, and its runtime type must match type_id
    /// exactly, as a boxed scalar for plain ids and a one-dimensional array for Array ids. A boxed
    /// int passed with Long fails on the unbox and comes back as an InvalidCast ScriptException.
    /// </summary>
    public override string ToString(object obj, ScriptParameterType type_id)
    {
      try
      {
        // Check sanity
        if (obj == null) { throw new ArgumentNullException(); }

        // Decipher is_array flag
        bool is_array = ((type_id & ScriptParameterType.Array) != 0);
        if (is_array) { type_id ^= ScriptParameterType.Array; }

        // Convert object
        string parameter;
        switch (type_id)
        {
          case ScriptParameterType.Bool:
            { parameter = _FromBoolToString(obj, is_array); } break;
          case ScriptParameterType.Byte:
            { parameter = _FromByteToString(obj, is_array); } break;
          case ScriptParameterType.Char:
            { parameter = _FromCharToString(obj, is_array); } break;
          case ScriptParameterType.Double:
            { parameter = _FromDoubleToString(obj, is_array); } break;
          case ScriptParameterType.Float:
            { parameter = _FromFloatToString(obj, is_array); } break;
          case ScriptParameterType.Int:
            { parameter = _FromIntToString(obj, is_array); } break;
          case ScriptParameterType.Long:
            { parameter = _FromLongToString(obj, is_array); } break;
          case ScriptParameterType.Short:
            { parameter = _FromShortToString(obj, is_array); } break;
          case ScriptParameterType.UInt:
            { parameter = _FromUIntToString(obj, is_array); } break;
          case ScriptParameterType.ULong:
            { parameter = _FromULongToString(obj, is_array); } break;
          case ScriptParameterType.UShort:
            { parameter = _FromUShortToString(obj, is_array); } break;
          case ScriptParameterType.String:
            { parameter = _FromStringToString(obj, is_array); } break;
          // Unlisted ids fall back to the one-argument ToString overload, and the Array flag is
          // not passed on.
          default:
            { parameter = ToString(obj); } break;
        }

        return parameter;
      }
      catch (ArgumentNullException e)
      {
        // Also covers empty arrays: every formatting helper rejects a zero-length array with
        // ArgumentNullException, so an empty array is reported as a null argument.
        throw new ScriptException(ScriptExceptionCode.ArgumentNull, "Exception: Cannot convert null parameter.", e);
      }
      catch (InvalidCastException e)
      {
        // Raised by the unboxing or array casts in the helpers when the runtime type of obj
        // differs from the requested type.
        throw new ScriptException(ScriptExceptionCode.InvalidCast, "Exception: Parameter cast invalid.", e);
      }
      catch (OverflowException e)
      {
        // Formatting itself does not change values, so this branch only re-codes an
        // OverflowException raised from inside a helper.
        throw new ScriptException(ScriptExceptionCode.Overflow, "Exception: Parameter conversion resulted in overflow.", e);
      }
      catch (Exception e)
      {
        throw new ScriptException(ScriptExceptionCode.Unknown, e);
      }
    }

    #region "FromString Helper Routines"

    /// <summary>
    /// Array text is split on ',' with no escaping. String.Split always yields at least one
    /// element, so "" becomes one empty element, which the element parser then accepts or rejects.
    /// </summary>
    private object _FromStringToBool(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          bool[] v = new bool[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" after trimming whitespace;
            // any other text, including "True", throws FormatException.
            v[i] = XmlConvert.ToBoolean(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // A scalar uses the same parser as an array element, so "1" and "true" both give true.
        return XmlConvert.ToBoolean(s);
      }
    }
    private object _FromStringToByte(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          byte[] v = new byte[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            // Each element is parsed on its own, so one bad element aborts the whole array:
            // "1,2,300" fails on the third item with OverflowException, and no partial array is
            // returned.
            v[i] = XmlConvert.ToByte(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToByte(s);
      }
    }
    private object _FromStringToChar(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          char[] v = new char[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            // ToChar requires a string of length one, so "a,b" parses but "a, b" fails on " b".
            v[i] = XmlConvert.ToChar(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToChar(s);
      }
    }
    private object _FromStringToDouble(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          double[] v = new double[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            // XmlConvert also accepts "INF", "-INF" and "NaN", and always uses '.' as the decimal
            // point, so "1,5" with Double|Array gives two values, 1 and 5, never 1.5.
            v[i] = XmlConvert.ToDouble(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToDouble(s);
      }
    }
    private object _FromStringToFloat(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          float[] v = new float[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            // Float elements follow the same rules as double, but values beyond the float range
            // fail in the parser.
            v[i] = XmlConvert.ToSingle(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToSingle(s);
      }
    }
    private object _FromStringToInt(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          int[] v = new int[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            // Leading and trailing whitespace around each number is allowed, so "1, 2 ,3" yields
            // {1, 2, 3}.
            v[i] = XmlConvert.ToInt32(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToInt32(s);
      }
    }
    private object _FromStringToLong(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          long[] v = new long[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            v[i] = XmlConvert.ToInt64(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToInt64(s);
      }
    }
    private object _FromStringToShort(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          short[] v = new short[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            // Parse string value
            v[i] = XmlConvert.ToInt16(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // A value such as "40000" is out of range for a 16-bit signed short and raises
        // OverflowException.
        return XmlConvert.ToInt16(s);
      }
    }
    private object _FromStringToUInt(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          uint[] v = new uint[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            v[i] = XmlConvert.ToUInt32(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // Unsigned parsing rejects negative text such as "-1" with OverflowException, which
        // FromString maps to the Overflow code.
        return XmlConvert.ToUInt32(s);
      }
    }
    private object _FromStringToULong(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          ulong[] v = new ulong[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            v[i] = XmlConvert.ToUInt64(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToUInt64(s);
      }
    }
    private object _FromStringToUShort(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          // Define array to hold parameter
          ushort[] v = new ushort[strings.Length];

          // Parse string values
          for (int i = 0; i < v.Length; i++)
          {
            v[i] = XmlConvert.ToUInt16(strings[i]);
          }

          return v;

        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToUInt16(s);
      }
    }
    /// <summary>
    /// Strings need no parsing: a scalar is returned as given, and an array keeps each piece
    /// exactly as split, spaces included, so "a, b" gives "a" and " b".
    /// </summary>
    private object _FromStringToString(string s, bool is_array)
    {
      if (is_array)
      {
        // Split by ','
        string[] strings = s.Split(new char[] { ',' });
        if (strings.Length > 0)
        {
          return strings;
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return s;
      }
    }
    #endregion

    #region "ToString Helper Routines"
    /// <summary>
    /// Formats each element with XmlConvert and joins the results with ','; an empty array throws
    /// ArgumentNullException instead of returning a string.
    /// </summary>
    private string _FromBoolToString(object obj, bool is_array)
    {
      if (is_array)
      {
        bool[] v = (bool[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            // XmlConvert writes booleans as lowercase "true" or "false", which _FromStringToBool
            // reads back.
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // obj must be a boxed bool; unboxing any other type throws InvalidCastException.
        return XmlConvert.ToString((bool)obj);
      }
    }
    private string _FromByteToString(object obj, bool is_array)
    {
      if (is_array)
      {
        byte[] v = (byte[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // Unboxing requires the exact type: a boxed int holding 5 is not accepted as a byte, even
        // though the value fits.
        return XmlConvert.ToString((byte)obj);
      }
    }
    private string _FromCharToString(object obj, bool is_array)
    {
      if (is_array)
      {
        char[] v = (char[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // A char is written as itself, a one-character string.
        return XmlConvert.ToString((char)obj);
      }
    }
    private string _FromDoubleToString(object obj, bool is_array)
    {
      if (is_array)
      {
        double[] v = (double[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            // Doubles are written in round-trip form, with "INF", "-INF" and "NaN" for the special
            // values, so _FromStringToDouble restores the same value.
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToString((double)obj);
      }
    }
    private string _FromFloatToString(object obj, bool is_array)
    {
      if (is_array)
      {
        float[] v = (float[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // A float must arrive boxed as float; a boxed double such as 1.5 fails the unbox.
        return XmlConvert.ToString((float)obj);
      }
    }
    private string _FromIntToString(object obj, bool is_array)
    {
      if (is_array)
      {
        int[] v = (int[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // The output uses invariant formatting, so -1234 is written as "-1234" with no group
        // separators.
        return XmlConvert.ToString((int)obj);
      }
    }
    private string _FromLongToString(object obj, bool is_array)
    {
      if (is_array)
      {
        long[] v = (long[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToString((long)obj);
      }
    }
    private string _FromShortToString(object obj, bool is_array)
    {
      if (is_array)
      {
        short[] v = (short[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToString((short)obj);
      }
    }
    private string _FromUIntToString(object obj, bool is_array)
    {
      if (is_array)
      {
        uint[] v = (uint[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToString((uint)obj);
      }
    }
    private string _FromULongToString(object obj, bool is_array)
    {
      if (is_array)
      {
        ulong[] v = (ulong[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        return XmlConvert.ToString((ulong)obj);
      }
    }
    private string _FromUShortToString(object obj, bool is_array)
    {
      if (is_array)
      {
        ushort[] v = (ushort[])obj;
        if (v.Length > 0)
        {
          string[] strings = new string[v.Length];
          for (int i = 0; i < strings.Length; i++)
          {
            strings[i] = XmlConvert.ToString(v[i]);
          }
          return String.Join(",", strings);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // Same pattern as the other numeric helpers; ushort values are written as plain decimal
        // digits.
        return XmlConvert.ToString((ushort)obj);
      }
    }
    /// <summary>
    /// Joins string elements unchanged; an element that itself contains ',' is split into several
    /// elements when _FromStringToString reads the text back.
    /// </summary>
    private string _FromStringToString(object obj, bool is_array)
    {
      if (is_array)
      {
        string[] v = (string[])obj;
        if (v.Length > 0)
        {
          return String.Join(",", v);
        }
        else { throw new ArgumentNullException(); }
      }
      else
      {
        // A plain string is returned as given; a non-string obj throws InvalidCastException at
        // this cast.
        return (string)obj;
      }
    }
    #endregion

  }
}
