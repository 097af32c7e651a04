/*
 * Routes System.Diagnostics trace output to a comma-delimited log file and reads such a file back.
 * StartLogging adds a LogTraceListener to the global Trace listeners, StopLogging closes and
 * removes every such listener, and ReadLog parses the file into LogRecord objects using the same
 * comma delimiter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using TelveLix.Utils;

namespace TelveLix.Utils
{
  public class LogManager
  {
    public static void StartLogging(String file)
    {
      // Defaults to SourceLevels.Information, so Verbose messages are filtered out.
      StartLogging( file, SourceLevels.Information );
    }
    public static void StartLogging(String file, SourceLevels level)
    {
      if( String.IsNullOrEmpty( file ) )
      {
        throw new ArgumentNullException( "file" );
      }

      // AutoFlush writes each message through at once so ReadLog sees it; UseGlobalLock serializes
      // listener calls across threads.
      Trace.AutoFlush = true;
      Trace.UseGlobalLock = true;

      LogTraceListener listener = new LogTraceListener( file );
      listener.Delimiter = ",";
      listener.Filter = new EventTypeFilter( level );
      listener.TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ProcessId | TraceOptions.ThreadId;
     
      Trace.Listeners.Add( listener );
    }


    public static void StopLogging()
    {
      List<TraceListener> logListeners = new List<TraceListener>();

      foreach( TraceListener listener in Trace.Listeners )
      {
        if( listener is LogTraceListener )
        {
          logListeners.Add( listener );
        }
      }

      // Listeners are collected first because removing from Trace.Listeners inside the first loop
      // would break its enumeration.
      foreach( TraceListener listener in logListeners )
      {
        listener.Close();
        Trace.Listeners.Remove( listener );
      }
    }


    public static void TraceException( Exception ex )
    {
      String msg = ex.ToString();
      // Newlines become spaces so one exception stays one log record.
      msg = msg.Replace( Environment.NewLine, "   " );

      Trace.TraceInformation( "Exception report: " + msg );
    }


    public static Collection<LogRecord> ReadLog(String filename)
    {
      Collection<LogRecord> logRecords = new Collection<LogRecord>();

      using( Stream stream = File.Open( filename, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite ) )
      {
        using( Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser( stream ) )
        {
          parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
          parser.SetDelimiters( new String[] { "," } );

          while( !parser.EndOfData )
          {
            String[] fields;

            try
            {
              fields = parser.ReadFields();
            }
            catch( Microsoft.VisualBasic.FileIO.MalformedLineException )
            {
              throw new InvalidOperationException( "invalid log record" );
            }

            LogRecord record = null;
            // Single-field lines and eleven-field records are accepted; any other field count
            // throws InvalidOperationException, as do malformed lines.
            if( fields.Length == 1 )
            {
              record = new LogRecord( fields[ 0 ] );
            }
            else if( fields.Length == 11 )
            {
              record = new LogRecord( fields );
            }
            else
            {
              throw new InvalidOperationException( "improperly formatted log record" );
            }

            logRecords.Add( record );
          }
        }
      }

      return logRecords;
    }

  } // eof class LogManager
}
