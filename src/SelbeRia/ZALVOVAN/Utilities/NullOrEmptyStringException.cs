using System;

namespace SelbeRia.ZALVOVAN.Utilities
{
  /// <summary>
  /// A null or empty string exception. 
  /// RunTimeAssert.NotNullOrEmptyString raises this exception.
  /// </summary>
  public class NullOrEmptyStringException : ApplicationException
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
    private Exception _exception;
    /// <summary>
    /// Exception associated with this exception, could be empty.
    /// </summary>
    public Exception Exception
    {
      get { return _exception; }
    }
    /// <summary>
    /// Constructor with message.
    /// </summary>
    /// <param name="message">Message to associate to the exception.</param>
    public NullOrEmptyStringException(string message)
    {
      _message = message;
    }
    /// <summary>
    /// Constructor with message and exception.
    /// </summary>
    /// <param name="e">Exception to associate.</param>
    /// <param name="message">Message to associate to the exception.</param>
    public NullOrEmptyStringException(Exception e, string message)
    {
      _message = message;
      // e is kept only in the Exception property. InnerException on the base stays null.
      _exception = e;
    }
  }
}
