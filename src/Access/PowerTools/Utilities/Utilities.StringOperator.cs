using System;

namespace Access.PowerTools.Utilities
{
  public sealed class Strings
  {
    /// <summary>
		/// Encode an object name to the msaccess standard
		/// </summary>
    public static string EncodeObjectName(string objectName)
    {
      // Letters, digits, '-', '_' and space are kept. Anything else becomes "_x" plus four hex
      // digits plus "_", e.g. "a.b" gives "a_x002E_b"; so does a '_' that starts such a code.
      string strRe = "";
      for (int lngPos = 0; lngPos < objectName.Length; lngPos++)
      {
        if (char.IsLetterOrDigit(objectName[lngPos]) || objectName[lngPos] == '-' || (objectName[lngPos] == '_' && !isCode(objectName, lngPos)) || objectName[lngPos] == ' ')
        {
          strRe = strRe + objectName[lngPos];
        }
        else
        {
          strRe += string.Format("_x{0:X4}_", (ushort)objectName[lngPos]);
        }
      }
      return strRe;
    }

    /// <summary>
    /// Decode an object name to the msaccess standard
    /// </summary>
    public static string DecodeObjectName(string objectName)
    {
      string strRe = "";
      for(int i=0;i<objectName.Length;i++)
      {
        if (isCode(objectName, i))
        {
          // Only a whole "_xHHHH_" is a code; any other "_x" is kept as it is.
          string objectNoToDecode = objectName.Substring(i+2,4);
          char cCode = (char)UInt32.Parse(objectNoToDecode,System.Globalization.NumberStyles.AllowHexSpecifier);
          strRe += cCode;
          // Together with the loop's i++ this skips all seven characters of "_xHHHH_".
          i+=6;
        }
        else
        {
          strRe += objectName[i];
        }
      }
      return strRe;
    }

    /// <summary>
    /// True when a code "_x" plus four hex digits plus "_" starts at position i.
    /// </summary>
    private static bool isCode(string objectName, int i)
    {
      uint code;
      return i + 6 < objectName.Length && objectName[i] == '_' && objectName[i + 1] == 'x' && objectName[i + 6] == '_'
        && UInt32.TryParse(objectName.Substring(i + 2, 4), System.Globalization.NumberStyles.AllowHexSpecifier, null, out code);
    }
  }
}
