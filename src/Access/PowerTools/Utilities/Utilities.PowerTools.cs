using System;
using System.Windows.Forms;

namespace Access.PowerTools.Utilities
{

  /// <summary>
  /// Base class for run progress event arguments
  /// </summary>
  public class RunProgressEventArgs : EventArgs
  {
    /// <summary>
    /// Plain public fields with no checks, so CurrentCountValue is not held within MaxCountValue.
    /// </summary>
    public int CurrentCountValue;
    public int MaxCountValue;
    public string Message;

  }
}
