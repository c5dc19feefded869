using System.Windows.Forms;
using Access.PowerTools.Settings;
namespace Access.PowerTools.Utilities
{

  /// <summary>
  /// A bunch of convenient class for showing Dialogs.
  /// </summary>
  public class Dialogs
  {
    /// <summary>
    /// Shows information message using the message box components.
    /// </summary>
    public static void ShowInfoMessage(string message)
    {
      // All three dialogs take their title from Globals.MESSAGE_CAPTION, so a title or version set
      // there shows on every box. Each call blocks until the user closes it.
      MessageBox.Show(message, Globals.MESSAGE_CAPTION,MessageBoxButtons.OK,MessageBoxIcon.Information);
    }

    /// <summary>
    /// Shows warning message using the message box components.
    /// </summary>
    public static void ShowWarningMessage(string message)
    {
      MessageBox.Show(message, Globals.MESSAGE_CAPTION,MessageBoxButtons.OK,MessageBoxIcon.Warning);
    }

    /// <summary>
    /// Shows error message using the message box components.
    /// </summary>
    public static void ShowErrorMessage(string message)
    {
      MessageBox.Show(message, Globals.MESSAGE_CAPTION,MessageBoxButtons.OK,MessageBoxIcon.Error);
    }
  }
}
