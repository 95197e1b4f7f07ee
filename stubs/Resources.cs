// Stands in for Oracle's MySql.Installer.Core engine: the engine's texts that the console prints.
namespace MySql.Installer.Core.Properties
{
  public static class Resources
  {
    public static string InternetConnectionValidating => "Checking the connection to the product download server...";
    public static string InternetConnectionRequestToEnableOfflineModeConsole => "No connection to the product download server was found. Do you want to turn on offline mode?";
    public static string YesOrNoForConsoleText => "[Y/N]: ";
    public static string InternetConnectionFound => "Connection found.";
    public static string InternetConnectionNotFound => "No connection found.";
    public static string OfflineModeEnabled => "Offline mode is on: nothing is downloaded.";
  }
}
