using System;
using System.IO;

namespace SelbeRia.ZALVOVAN.Utilities
{
  /// <summary>
  /// Simple log writer, that writes log line to a file, 
  /// and clears it if this grows above certain point.
  /// </summary>
  public class SimpleLogWriter
  {
    /// <summary>
    /// One lock per log file. It only orders writers inside this process.
    /// </summary>
    static object _locker = new object();// have an object we can use as a locker
    private static string _logFullPath;
    /// <summary>
    /// Log file full path.
    /// If not set, will default to [AssemblyDir]\Logs\LogFile.log
    /// </summary>
    public static string LogFullPath
    {
      get
      {
        if (string.IsNullOrEmpty(_logFullPath))
        {
          // This is only used while the path is null or empty, and setting it to empty brings the
          // default back.
          _logFullPath = Context.ExecutingAssemblyFolderName + @"\Logs\LogFile.log";
        }
        return _logFullPath;
      }
      set { _logFullPath = value; }
    }
    /// <summary>
    /// Logs the message to the log file, 
    /// and clears the log file, if this grows above certain points
    /// on disk (currently 1 MB).
    /// </summary>
    /// <param name="message"></param>
    public static void WriteLogLine(string message)
    {
      try
      {
        string logFullPath = LogFullPath;
        // The folder must exist before the size check and the append, since AppendAllText does not
        // create directories.
        createLogFolder(logFullPath);
        //if the file is more than 1M back it up and clear it...
        if (File.Exists(logFullPath))
        {
          long fileLengthInBytes = new FileInfo(logFullPath).Length;//will be in bytes
          // The limit is 1024 * 1024 = 1,048,576 bytes. The size is read outside the lock, and read
          // again inside it, as another writer may have rolled the log over meanwhile.
          if (fileLengthInBytes > 1024 * 1024)// more than 1 MB
          {
            lock (_locker)
            {
              if (new FileInfo(logFullPath).Length > 1024 * 1024)
              {
                //backup the file
                string bak = logFullPath + ".bak";
                // With overwrite set there is only ever one ".bak", and each rollover replaces the
                // previous backup.
                File.Copy(logFullPath, bak, true);
                // The log is truncated rather than deleted, so the next append writes to an empty
                // file at the same path.
                File.WriteAllText(logFullPath, "");
              }
            }
          }
        }
        // Each line is prefixed with day/month/year and 24-hour time, and ends with
        // Environment.NewLine.
        message = string.Format("{0:dd/MM/yyyy HH:mm:ss} - ", DateTime.Now) + message + Environment.NewLine;
        lock (_locker)
        {
          File.AppendAllText(logFullPath, message);
        }
        Console.Write("LOG: " + message);
      }
      catch (Exception e)
      {
        // Any failure overwrites "<log path>.err.txt" with just the latest message. An exception
        // thrown here is not caught.
        string error = LogFullPath + ".err.txt";
        File.WriteAllText(error, e.Message);
      }
    }
    static object _webLogLocker = new object();// have an object we can use as a locker
    private static string _webLogFullPath;
    /// <summary>
    /// Web Log file full path.
    /// If not set, will default to [ParentDir]\MyWebServiceLogs\WebLogFile.log
    /// </summary>
    public static string WebLogFullPath
    {
      get
      {
        if (string.IsNullOrEmpty(_webLogFullPath))
        {
          // The same size limit and backup rules apply as in WriteLogLine, with a separate path
          // and lock.
          _webLogFullPath = Context.WebLogsFolder + @"\WebLogFile.log";
        }
        return _webLogFullPath;
      }
      set { _webLogFullPath = value; }
    }
    /// <summary>
    /// Logs the message to the log file, 
    /// and clears the log file, if this grows above certain points
    /// on disk (currently 1 MB).
    /// </summary>
    /// <param name="message"></param>
    public static void WriteWebLogLine(string message)
    {
      try
      {
        string logFullPath = WebLogFullPath;
        createLogFolder(logFullPath);
        //if the file is more than 1M back it up and clear it...
        if (File.Exists(logFullPath))
        {
          long fileLengthInBytes = new FileInfo(logFullPath).Length;//will be in bytes
          if (fileLengthInBytes > 1024 * 1024)// more than 1 MB
          {
            lock (_webLogLocker)
            {
              if (new FileInfo(logFullPath).Length > 1024 * 1024)
              {
                //backup the file
                string bak = logFullPath + ".bak";
                File.Copy(logFullPath, bak, true);
                File.WriteAllText(logFullPath, "");
              }
            }
          }
        }
        message = string.Format("{0:dd/MM/yyyy HH:mm:ss} - ", DateTime.Now) + message + Environment.NewLine;
        lock (_webLogLocker)
        {
          File.AppendAllText(logFullPath, message);
        }
        Console.Write("LOG: " + message);
      }
      catch (Exception e)
      {
        string error = WebLogFullPath + ".err.txt";
        File.WriteAllText(error, e.Message);
      }
    }
    private static void createLogFolder(string fullPath)
    {
      string folder = Path.GetDirectoryName(fullPath);
      if (!(Directory.Exists(folder)))
      {
        //first create folder
        Directory.CreateDirectory(folder);
      }
    }
  }
}
