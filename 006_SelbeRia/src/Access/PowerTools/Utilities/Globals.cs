namespace Access.PowerTools.Utilities 
{
  public class Globals
  {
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
