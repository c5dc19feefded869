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
      // digits plus "_", e.g. "a.b" gives "a_x002E_b".
      string strRe = "";
      for (int lngPos = 0; lngPos < objectName.Length; lngPos++)
      {
        if (char.IsLetterOrDigit(objectName[lngPos]) || objectName[lngPos] == '-' || objectName[lngPos] == '_' || objectName[lngPos] == ' ')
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
        if ((objectName[i] == '_') && (i<objectName.Length-1) && (objectName[i+1] == 'x'))
        {
          // Any "_x" is treated as a code and needs four hex digits after it. Otherwise Substring
          // or Parse throws.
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
  }
}
