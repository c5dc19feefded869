using SelbeRia.ZALVOVAN.Utilities;

namespace Access.PowerTools.Settings 
{
  public class Globals
  {
    /// <summary>
    /// The bridge to the host application that the add-in stores when it is first used.
    /// </summary>
    public static object HostApplication { get; set; }
    /// <summary>
    /// Folder of the Northwind simulation seed files; ends with a path separator.
    /// </summary>
    public static string NorthdwindDatabaseSeedFilesFolder { get; set; }
    /// <summary>
    /// Folder that a simulated restore clears first.
    /// </summary>
    public static string RestoredFilesFolder { get; set; }
    /// <summary>
    /// True to run against the Northwind simulation instead of the host's database.
    /// </summary>
    public static bool SimulationModeOn { get; set; }
    /// <summary>
    /// Gives the settings their values.
    /// </summary>
    public static void Init()
    {
      SimulationModeOn = false;
      NorthdwindDatabaseSeedFilesFolder = Context.MakeAbsoluteFolderName(@".\Northwind");
      RestoredFilesFolder = Context.MakeAbsoluteFolderName(@".\Restored");
    }
    /// <summary>
    /// Shows the application's title and version.
    /// </summary>
    public static void ShowAboutBox()
    {
      Utilities.Dialogs.ShowInfoMessage(APPLICATION_TITLE + System.Environment.NewLine + APPLICATION_VERSION);
    }
    private static string _applicationVersion;
    /// <summary>
    /// Gets the caption used for program messages.
    /// </summary>
    public static string MESSAGE_CAPTION
    {
      // Built on each read, so setting the title or version changes every later dialog caption.
      get { return APPLICATION_TITLE + " - " + APPLICATION_VERSION; }
    }
    /// <summary>
    /// Gets or sets the version of the application
    /// </summary>
    public static string APPLICATION_VERSION
    {
      get
      {
        if (string.IsNullOrEmpty(_applicationVersion))
        {
          // Applied while the value is null or empty, so setting "" restores this default.
          _applicationVersion = @"v.0.0.1 (08-FEB-10)";
        }
        return _applicationVersion;
      }
      set { _applicationVersion = value; }
    }
    private static string _applicationTitle;
    /// <summary>
    /// Gets or sets the title used for programs.
    /// </summary>
    public static string APPLICATION_TITLE
    {
      get
      {
        if (string.IsNullOrEmpty(_applicationTitle))
        {
          // Applied while the value is null or empty, so setting "" restores this default.
          _applicationTitle = @"Access PowerTools Utilities";
        }
        return _applicationTitle;
      }
      set { _applicationTitle = value; }
    }
  }
}
