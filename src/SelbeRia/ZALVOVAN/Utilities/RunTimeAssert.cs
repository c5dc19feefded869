using System;
using System.IO;

namespace SelbeRia.ZALVOVAN.Utilities
{
	/// <summary>
	/// An assertion class. That asserts whatever you like.
	/// </summary>
	public class RunTimeAssert
	{
		/// <summary>
		/// Asserts true on any condition, raise AssertionException if not true.
		/// </summary>
		public static void True(bool condition, string message)
		{
			// The only assertion that takes a caller message.
			if (!condition)
			{
				throw new AssertionException(message);
			}
		}

		/// <summary>
		/// Asserts null on any reference, raise AssertionException if found to be null.
		/// </summary>
    public static void NotNull(object objectToCheckForNull)
    {
      if (objectToCheckForNull == null)
      {
        throw new AssertionException("Object reference not set to an instance of an object.");
      }
    }

    /// <summary>
    /// Asserts null on any reference, raise AssertionException if found to be null.
    /// </summary>
    public static void NotNull(object objectToCheckForNull, string message)
    {
      if (objectToCheckForNull == null)
      {
        throw new AssertionException(message);
      }
    }
		/// <summary>
		/// Asserts null or empty string, raise NullOrEmptyStringException if found to be null or empty.
		/// </summary>
		public static void NotNullOrEmptyString(string stringToCheckForNull)
		{
			// Only null or "" fail here. Whitespace passes, and the exception is
			// NullOrEmptyStringException, not AssertionException.
			if ((stringToCheckForNull == null) || (stringToCheckForNull.Length == 0))
			{
				throw new NullOrEmptyStringException("Null or empty string");
			}
		}

		/// <summary>
		/// Throws UnreachableCodeException always!
		/// </summary>
		public static void CantReach(string message)
		{
			// The compiler does not know this never returns, so a caller in a value-returning
			// method still needs its own return or throw.
			throw new UnreachableCodeException(message);
		}

    /// <summary>
    /// Throws UnreachableCodeException with an exception
    /// always.
    /// </summary>
    public static void ImpossibleException(Exception e, string message)
    {
      throw new UnreachableCodeException(e,message);
    }

    /// <summary>
    /// Assert if a file exists.
    /// </summary>
    /// <param name="fullPath">File path to check for</param>
    public static void FileExists(string fullPath)
    {
      // File.Exists also returns false for null, malformed paths or denied access, so all of those
      // throw here.
      if (!File.Exists(fullPath))
      {
        throw new AssertionException(string.Format("File doesn't exists {0}", fullPath));
      }
    }

    /// <summary>
    /// Assert if a folder exists
    /// </summary>
    /// <param name="folderFullPath">Folder full path to check</param>
    public static void FolderExists(string folderFullPath)
    {
      if (!Directory.Exists(folderFullPath))
      {
        throw new AssertionException(string.Format("Folder doesn't exists {0}", folderFullPath));
      }
    }
    
	}
}
