/*
 * An exception that carries a rejection code with its message, so a catcher can report the
 * matching code; the inner-exception overload also keeps the underlying cause.
 */
using System;
using SpeechExec.Recognition.Common.Enums;

namespace SEESpKitSrServerImpl.Exceptions
{
  public class QueueProcessorException : Exception
  {
    public RejectionCode RejectionCode { get; set; }


    public QueueProcessorException(string message, RejectionCode rejectionCode) : base(message)
    {
      RejectionCode = rejectionCode;
    }

    public QueueProcessorException(string message, RejectionCode rejectionCode, Exception innerException)
      : base(message, innerException)
    {
      RejectionCode = rejectionCode;
    }
  }
}
