using System.IO;
using SelbeRia.ZALVOVAN.Utilities;

namespace Access.PowerTools.Utilities
{
  /// <summary>
  /// A bunch of convenient class for working with folders and files.
  /// </summary>
  public class FilesAndFolders
  {
    /// <summary>
    /// Deletes all the files from the folder.
    /// </summary>
    public static void ClearFolder(string backUpFolderPath)
    {
      // Throws AssertionException when the folder is missing.
      RunTimeAssert.FolderExists(backUpFolderPath);
      
      //delete every file in the folder
      string[] files = Directory.GetFiles(backUpFolderPath);
      // Only files directly in the folder are deleted. Subfolders and their contents stay.
      foreach (string file in files)
      {
        File.Delete(file);
      }
    }

    /// <summary>
    /// Backs up a file into the same folder, naming the copy
    /// with the first free auto increment number.
    /// </summary>
    /// <param name="sourceFileFullPath">File full path to back-up</param>
    public static void BackUpFile(string sourceFileFullPath)
    {
      string backUpFileName = Path.GetFileNameWithoutExtension(sourceFileFullPath);
      string folderName = Path.GetDirectoryName(sourceFileFullPath);
      string extension = Path.GetExtension(sourceFileFullPath);
      string destination = "";
      int autoIncrement = 0;
      do
      {
        autoIncrement++;
        // "C:\db\data.mdb" gives "data;1.mdb", then "data;2.mdb" and so on. A number freed by a
        // deleted copy is reused first.
        destination = Path.Combine(folderName,backUpFileName + @";" + autoIncrement + extension);
      }
      while (File.Exists(destination));
      // Copy without overwrite, so it throws if the destination exists by the time of the copy.
      File.Copy(sourceFileFullPath, destination);
    }
  }
}
