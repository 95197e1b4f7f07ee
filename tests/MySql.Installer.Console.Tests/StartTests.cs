/*
 * Checks how the built console starts: applying the starter catalog on a first run, failing when
 * no catalog is present, choosing the licence mode from the first argument, refusing unknown
 * commands, and asking to switch to offline mode when the catalog URL does not answer.
 */
namespace MySql.Installer.Console.Tests
{
  public class StartTests
  {
    [Fact]
    public void FirstStartAppliesTheStarterCatalogAndShowsStatus()
    {
      using var home = new InstallerHome();
      // With only the licence word and an n answer, the run exits with 0, the seeded products.xml
      // is gone from the home root and a copy exists under Manifest.
      var (code, output) = home.Run("n\n", "community");
      Assert.Equal(0, code);
      Assert.Contains("You are using the Community mode", output);
      Assert.Contains("Version: 1.0.0", output);
      Assert.Contains("No MySQL products installed.", output);
      Assert.True(File.Exists(home.File("Manifest", "products.xml")));
      Assert.False(File.Exists(home.File("products.xml")));
    }

    [Fact]
    public void AHomeWithoutAnyCatalogIsABrokenInstallation()
    {
      // seed: false leaves the home without products.xml, and startup reports failure with a
      // nonzero exit code.
      using var home = new InstallerHome(seed: false);
      var (code, output) = home.Run(null, "community", "status");
      Assert.NotEqual(0, code);
      Assert.Contains("No configuration information or products present: MySQL Installer is not installed correctly", output);
      Assert.Contains("Program Initialization Failed.", output);
    }

    [Fact]
    public void AnUnknownCommandIsNamedAndRefused()
    {
      using var home = new InstallerHome();
      var (code, output) = home.Run(null, "community", "frobnicate", "--silent");
      Assert.Equal(1, code);
      Assert.Contains("Unsupported action frobnicate", output);
    }

    [Fact]
    public void TheLicenceWordPicksTheModeAndWhatIsListed()
    {
      using var home = new InstallerHome();
      // The licence word filters list results: commercial shows no community entries for the same
      // server.
      var commercial = home.Run(null, "commercial", "list", "--name=server", "--silent").Output;
      Assert.Contains("You are using the Commercial mode", commercial);
      Assert.Contains("MySQL Server 8.0.30 License=Commercial", commercial);
      Assert.DoesNotContain("License=Community", commercial);
      Assert.Contains("MySQL Server 8.0.30 License=Community", home.Run(null, "community", "list", "--name=server", "--silent").Output);
    }

    [Fact]
    public void WithoutAConnectionTheUserIsAskedToTurnOnOfflineMode()
    {
      // With the catalog URL pointing nowhere, Y accepts the offer and OfflineMode is saved, so
      // the next run starts offline without asking.
      using var home = new InstallerHome { CatalogUrl = DownloadServer.DownUrl };
      var (_, output) = home.Run("Y\n", "community", "status");
      Assert.Contains("Do you want to turn on offline mode?", output);
      Assert.Contains("\"OfflineMode\": true", File.ReadAllText(home.File("settings.json")));

      output = home.Run(null, "community", "status").Output;
      Assert.Contains("Application is running in OFFLINE mode", output);
      Assert.DoesNotContain("turn on offline mode", output);
    }

    [Fact]
    public void SilentStartDoesNotAskForOfflineMode()
    {
      using var home = new InstallerHome();
      // --silent suppresses the question even with Y waiting on standard input, and OfflineMode
      // stays false.
      var (_, output) = home.Run("Y\n", "community", "status", "--silent");
      Assert.DoesNotContain("turn on offline mode", output);
      Assert.Contains("\"OfflineMode\": false", File.ReadAllText(home.File("settings.json")));
    }
  }
}
