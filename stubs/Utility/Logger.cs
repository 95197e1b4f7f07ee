// Stands in for Oracle's MySql.Utility library: the log file writer.
using System;
using System.IO;

namespace MySql.Utility.Classes.Logging
{
  public static class Logger
  {
    /// <summary>The file the log lines are appended to; nothing is logged while it is null.</summary>
    public static string LogFile { get; set; }

    public static void LogInformation(string message)
    {
      Write("INFO", message);
    }

    public static void LogException(Exception exception, bool showErrorDialog = false, string message = null, string title = null, bool critical = false, bool includeStackTrace = true)
    {
      Write("ERROR", (message == null ? string.Empty : message + " ") + (includeStackTrace ? exception.ToString() : exception.Message));
    }

    private static void Write(string level, string message)
    {
      if (LogFile == null)
        return;
      Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
      File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
    }
  }
}
