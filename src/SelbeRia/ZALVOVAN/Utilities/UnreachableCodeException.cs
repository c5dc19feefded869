using System;

namespace SelbeRia.ZALVOVAN.Utilities
{
  /// <summary>
  /// An unreachable code exception. 
  /// CantReach and ImpossibleException raise this exception.
  /// </summary>
  public class UnreachableCodeException : System.ApplicationException 
	{
    private string _message;
    /// <summary>
    /// Message associated with this exception.
    /// </summary>
    public override string Message
    {
      // Message is overridden because the base constructor is never given the text.
      get { return _message; }
    }
    private Exception _exception;
    /// <summary>
    /// Exception associated with this exception, could be empty.
    /// </summary>
    public  Exception Exception
    {
      get { return _exception; }
    }
    /// <summary>
    /// Constructor with message.
    /// </summary>
    /// <param name="message">Message to associate to the exception.</param>
    public UnreachableCodeException(string message) 
		{
      _message = message;
		}
    /// <summary>
    /// Constructor with message and original exceptopn.
    /// </summary>
    /// <param name="e">Exception to associate.</param>
    /// <param name="message">Message to associate to the exception.</param>
		public UnreachableCodeException(Exception e, string message) 
		{
      _message = message;
      // e is kept only in the Exception property. InnerException on the base stays null because e
      // is not passed to the base constructor.
      _exception = e;
    }
	}
}
