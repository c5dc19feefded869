using System;

namespace SelbeRia.ZALVOVAN.Utilities
{
  /// <summary>
  /// An assertion exception that will be raise if you try to assert something.
  /// </summary>
  public class AssertionException : System.ApplicationException 
  {
    private string _message;
    /// <summary>
    /// Message associated with this exception.
    /// </summary>
    public override string Message
    {
      // Overridden because the base constructor is called without the text.
      get { return _message; }
    }
    /// <summary>
    /// Constructor with message.
    /// </summary>
    /// <param name="message">Message to associate to the exception.</param>
    public AssertionException(string message) 
    {
      _message = message;
    }
  }
}
