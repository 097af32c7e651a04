/*
 * Keeps a newest-on-top history of named commands and their arguments; Record pushes entries and
 * Initialize empties the history.
 */
using System.Collections.Generic;

namespace TelveLix.GeoViewer.Library {
  public class CommandStack {
    /// <summary>
    ///   A stack of recorded commands
    /// </summary>
    Stack<CommandRecord> m_commands;

    /// <summary>
    ///   constructor
    /// </summary>
    public CommandStack()
    {
      Initialize();
    }

    public void Initialize()
    {
      // The first call allocates the stack; later calls clear it, so existing entries are dropped.
      if (m_commands == null)
      {
        m_commands = new Stack<CommandRecord>();
      }
      else
      {
        m_commands.Clear();
      }
    }

    public void Record(string name, params object[] args)
    {
      CommandRecord record = new CommandRecord(name, args);
      m_commands.Push(record);
    }
  }
}
