using System;

namespace TelveLix.Utils
{
  /// <summary>
  ///  One line of a log written by LogManager: either plain text, or the 11 fields that the
  ///  log trace listener writes (source, event type, id, message, data, process id, logical
  ///  operation stack, thread id, date/time, timestamp, call stack).
  /// </summary>
  public class LogRecord
  {
    public LogRecord( String text )
    {
      Message = text;
    }

    public LogRecord( String[] fields )
    {
      Message = fields[ 3 ];
    }

    public String Message { get; private set; }
  }


  /// <summary>
  ///  The trace listener LogManager adds and removes; its own type tells it apart from the
  ///  application's other listeners.
  /// </summary>
  public class LogTraceListener : System.Diagnostics.DelimitedListTraceListener
  {
    public LogTraceListener( String file )
      : base( file )
    {
    }
  }
}
