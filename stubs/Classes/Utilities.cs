// Stands in for Oracle's MySql.Installer.Core engine: its helpers, and the network check against the download server.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MySql.Installer.Core.Enums;
using MySql.Utility.Classes.Logging;

namespace MySql.Installer.Core.Classes
{
  public static class Utilities
  {
    public static void InitializeLogger(bool console, bool verbose)
    {
      Logger.LogFile = Path.Combine(InstallerConfiguration.HomeDirectory, "Logs", console ? "installer-console.log" : "installer.log");
    }

    public static DateTime GetLastRunDate(LicenseType license)
    {
      return InstallerSettings.Read().LastRunDates.TryGetValue(license, out var date) ? date : DateTime.MinValue;
    }

    public static void SetLastRunDate(LicenseType license)
    {
      var settings = InstallerSettings.Read();
      settings.LastRunDates[license] = DateTime.Now;
      settings.Save();
    }

    /// <summary>True when the process runs as root.</summary>
    public static bool Elevated()
    {
      return Environment.IsPrivilegedProcess;
    }

    public static bool IsValidHttpUrl(string url)
    {
      return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>Reads a password, echoing the mask for each key; reads a line when input is redirected.</summary>
    public static string ReadConsolePassword(char mask)
    {
      if (Console.IsInputRedirected)
        return Console.ReadLine();

      var password = new StringBuilder();
      while (true)
      {
        var key = Console.ReadKey(true);
        if (key.Key == ConsoleKey.Enter)
          break;
        if (key.Key == ConsoleKey.Backspace)
        {
          if (password.Length == 0)
            continue;
          password.Length--;
          Console.Write("\b \b");
          continue;
        }

        if (char.IsControl(key.KeyChar))
          continue;
        password.Append(key.KeyChar);
        Console.Write(mask);
      }

      Console.WriteLine();
      return password.ToString();
    }
  }

  public static class NetworkUtilities
  {
    internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

    /// <summary>True when any of the URLs answers an HTTP GET.</summary>
    public static bool CheckInternetConnection(string[] urls)
    {
      return urls != null && urls.Any(url =>
      {
        try
        {
          using var response = Client.GetAsync(url).GetAwaiter().GetResult();
          return true;
        }
        catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException || exception is InvalidOperationException)
        {
          return false;
        }
      });
    }
  }
}
