/*
 * Covers installing, updating the catalog and reading status through the built console, with
 * packages fetched from a local HTTP server. IClassFixture makes xUnit create one DownloadServer
 * for the class and pass it to the constructor, so the tests share its listener. Each test builds
 * its own InstallerHome and points it at the server through CatalogUrl. Runs inside a test share
 * that home, so earlier installs decide what later commands find in installed-products.json, the
 * product cache and Program Files.
 */
using System.Text.RegularExpressions;

namespace MySql.Installer.Console.Tests
{
  public class InstallUpdateStatusTests : IClassFixture<DownloadServer>
  {
    /// <summary>
    /// The shared fixture; its Url is handed to each home so the console downloads from the stub
    /// download folder.
    /// </summary>
    private readonly DownloadServer _server;

    public InstallUpdateStatusTests(DownloadServer server)
    {
      _server = server;
    }

    [Fact]
    public void InstallDownloadsIntoTheCacheAndStatusListsIt()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // The product is given as name;version, so 8.0.30 is picked, although the catalog also
      // offers 8.0.31.
      var (code, output) = home.Run(null, "community", "install", "server;8.0.30", "--silent");
      Assert.Equal(0, code);
      Assert.Contains("Downloading MySQL Server 8.0.30", output);
      // The dots between the product name and Done are matched with \.+ so the progress output can
      // vary in length.
      Assert.Matches(@"Installing MySQL Server 8\.0\.30\.+\nDone", output);
      // The package lands in Product Cache under its download name and then in Program Files under
      // the MySQL Server 8.0 folder, so both paths are checked.
      Assert.True(File.Exists(home.File("Product Cache", "mysql-server-8.0.30-winx64.xml")));
      Assert.True(File.Exists(home.File("Program Files", "MySQL Server 8.0", "mysql-server-8.0.30-winx64.xml")));
      // The log path is read from the output's Log saved to line, and the log must list the four
      // features installed when none are chosen.
      var log = Regex.Match(output, "Log saved to (.*)").Groups[1].Value.Trim();
      Assert.Contains("Installed MySQL Server 8.0.30 with features: MAIN, CLIENT, DEVEL, DOCUMENTATION", File.ReadAllText(log));

      output = home.Run(null, "community", "status").Output;
      // Status prints each product with tab-indented details, and the install date is compared
      // with today's short date in the test's own culture.
      Assert.Contains("MySQL Server 8.0.30\n\t Architecture=X64\n\t Installed On " + DateTime.Now.ToShortDateString(), output);
      Assert.Contains("Install Location: " + home.File("Program Files", "MySQL Server 8.0"), output);
    }

    [Fact]
    public void InstallAsksForConfirmationWithoutSilent()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // Without --silent the console asks for confirmation; answering n leaves nothing installed,
      // which the next status run shows.
      var output = home.Run("n\n", "community", "install", "workbench").Output;
      Assert.Contains("Following products will be installed\n    MySQL Workbench 8.0.31-X64", output);
      Assert.DoesNotContain("Installing", output);
      Assert.Contains("No MySQL products installed.", home.Run(null, "community", "status").Output);

      // Answering y to the same prompt runs the install.
      Assert.Contains("The installation has finished.", home.Run("y\n", "community", "install", "workbench").Output);
      Assert.Contains("MySQL Workbench 8.0.31", home.Run(null, "community", "status").Output);
    }

    [Fact]
    public void InstallTakesTheChosenFeaturesAndKeepsTheRequiredOnes()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // Caching the package first means these installs start from the cache; the last part of the
      // test repeats the install in a fresh home that has to download.
      home.Cache("mysql-workbench-8.0.31-winx64.xml");
      // Features follow the colon; choosing only SAMPLES leaves out a required feature, which ends
      // the run with exit code 2.
      var (code, output) = home.Run(null, "community", "install", "workbench:SAMPLES", "--silent");
      Assert.Equal(2, code);
      Assert.Contains("Product MySQL Workbench requires a feature that is not selected", output);
      Assert.Contains("No matching features NOPE for MySQL Workbench 8.0.31", home.Run(null, "community", "install", "workbench:MAIN;NOPE", "--silent").Output);
      // Neither refused install wrote installed-products.json.
      Assert.False(File.Exists(home.File("installed-products.json")));

      // A trailing semicolon is accepted and leaves MAIN as the only choice.
      home.Run(null, "community", "install", "workbench:MAIN;", "--silent");
      var installed = File.ReadAllText(home.File("installed-products.json"));
      // [^}]* keeps each match inside one feature's JSON object, so Installed is tied to the right
      // feature name.
      Assert.Matches("\"Name\": \"MAIN\",[^}]*\"Installed\": true", installed);
      Assert.Matches("\"Name\": \"SAMPLES\",[^}]*\"Installed\": false", installed);

      // A second home without the cached package checks that a downloaded install, here run
      // together with the server in one command, records the same unselected SAMPLES feature.
      using var downloaded = new InstallerHome { CatalogUrl = _server.Url };
      downloaded.Run(null, "community", "install", "workbench:MAIN", "server;8.0.30", "--silent");
      Assert.Matches("\"Name\": \"SAMPLES\",[^}]*\"Installed\": false", File.ReadAllText(downloaded.File("installed-products.json")));
    }

    [Fact]
    public void SetupTypeInstallsItsNewestGaProductsOnlyOnACleanSystem()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // A setup type other than custom cannot be combined with a named product.
      Assert.Contains("setuptype when set to custom", home.Run(null, "community", "install", "--setup-type=developer", "workbench", "--silent").Output);

      // On a home with nothing installed, the developer setup type with --only-ga-products
      // installs the five 8.0.31 products below, and neither an 8.1.0 version nor the samples
      // package appears.
      var output = home.Run(null, "community", "install", "--setup-type=developer", "--only-ga-products", "--silent").Output;
      foreach (var product in new[] { "MySQL Server 8.0.31", "MySQL Workbench 8.0.31", "MySQL Shell 8.0.31", "MySQL Router 8.0.31", "Connector/ODBC 8.0.31" })
        Assert.Matches($"Installing {product}\\.+\nDone", output);
      Assert.DoesNotContain("8.1.0", output);
      Assert.DoesNotContain("Samples and Examples", output);

      // Run again once products are installed, the setup type is refused with exit code 1.
      var (code, refused) = home.Run(null, "community", "install", "--setup-type=server", "--silent");
      Assert.Equal(1, code);
      Assert.Contains("Parameter setuptype must be sent with custom value", refused);
    }

    [Fact]
    public void InstallRefusesWhatItCannotInstall()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // Three refusals in a row: an unknown name, a name matching several catalog products, and a
      // package whose server prerequisite is missing; none of them creates
      // installed-products.json.
      Assert.Contains("No matching products were found for sakila.", home.Run(null, "community", "install", "sakila", "--silent").Output);
      Assert.Contains("Connector/ODBC matches several products", home.Run(null, "community", "install", "Connector/ODBC", "--silent").Output);
      Assert.Contains("MySQL Server must be installed first.", home.Run(null, "community", "install", "examples", "--silent").Output);
      Assert.False(File.Exists(home.File("installed-products.json")));

      home.Run(null, "community", "install", "server;8.0.30", "--silent");
      // With 8.0.30 installed, asking for 8.0.31 of the same server is refused, and the message
      // names the installed version.
      var output = home.Run(null, "community", "install", "server;8.0.31", "--silent").Output;
      Assert.Contains("Product MySQL Server 8.0.30 is already installed in your system", output);
      // Once a server is present, the samples package installs at version 8.0.31.
      Assert.Matches(@"Installing Samples and Examples 8\.0\.31\.+\nDone", home.Run(null, "community", "install", "examples", "--silent").Output);
    }

    [Fact]
    public void AServerOfAnotherSeriesIsInstalledWithAWarning()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      home.Run(null, "community", "install", "server;8.0.30", "--silent");
      // The version prefix 5.7 picks 5.7.40; being of another series than the installed server
      // only adds a warning before the install proceeds.
      var output = home.Run(null, "community", "install", "server;5.7", "--silent").Output;
      Assert.Contains("Warning: MySQL Server 5.7.40 is of another series than MySQL Server 8.0.30.", output);
      Assert.Matches(@"Installing MySQL Server 5\.7\.40\.+\nDone", output);
    }

    [Fact]
    public void OfflineModeInstallsOnlyFromTheCache()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // Offline mode is saved by a set run whose output is not checked, and each later run in this
      // home reads it.
      home.Run(null, "community", "set", "--offline-mode=true");
      var output = home.Run(null, "community", "install", "server;8.0.30", "--silent").Output;
      Assert.Contains("Offline mode is on: nothing is downloaded.", output);
      Assert.Matches(@"Installing MySQL Server 8\.0\.30\.+\nFailed", output);
      // The offline install fails without creating the Product Cache folder or recording any
      // product.
      Assert.False(Directory.Exists(home.File("Product Cache")));
      Assert.Contains("No MySQL products installed.", home.Run(null, "community", "status").Output);
    }

    [Fact]
    public void CommercialPackagesNeedTheMosSignInUnlessTheyAreCached()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // Without MOS credentials the commercial install is refused; with them the download from the
      // stub server does not succeed, and nothing is installed.
      Assert.Contains("-mos-user are missing", home.Run(null, "commercial", "install", "server;8.0.30", "--silent").Output);
      var output = home.Run(null, "commercial", "install", "server;8.0.30", "--silent", "--mos-user=ann", "--mos-password=secret").Output;
      Assert.Contains("MySQL Server 8.0.30 did not download correctly.", output);
      Assert.DoesNotContain("Installing", output);

      // With the commercial package already cached, the install goes ahead without credentials
      // after a y confirmation, and status lists it as a commercial package.
      home.Cache("mysql-commercial-server-8.0.30-winx64.xml");
      Assert.Matches(@"Installing MySQL Server 8\.0\.30\.+\nDone", home.Run("y\n", "commercial", "install", "server;8.0.30").Output);
      Assert.Contains("Your currently installed commercial packages include", home.Run(null, "commercial", "status").Output);
    }

    [Fact]
    public void UpdateAppliesTheServersCatalogAndListsUpgrades()
    {
      // DownUrl names a loopback port where nothing listens; the server package is cached first,
      // so the install does not need a download.
      using var home = new InstallerHome { CatalogUrl = DownloadServer.DownUrl };
      home.Cache("mysql-server-8.0.30-winx64.xml");
      home.Run(null, "community", "install", "server;8.0.30", "--silent");

      // Update against the dead URL exits with 2 and leaves the applied catalog at version 1.0.0
      // in Manifest/products.xml.
      var (code, output) = home.Run(null, "community", "update", "--silent");
      Assert.Equal(2, code);
      Assert.Contains("Remote host connection failed.", output);
      Assert.Contains("1.0.0", File.ReadAllText(home.File("Manifest", "products.xml")));

      // CatalogUrl is read at each Run, so pointing it at the live server between runs lets the
      // same home update to catalog 1.0.1, after which the installed 8.0.30 server is listed for
      // upgrade.
      home.CatalogUrl = _server.Url;
      output = home.Run(null, "community", "update", "--silent").Output;
      Assert.Contains("Product catalog has been downloaded successfully.", output);
      Assert.EndsWith("Version: 1.0.1\n\nBelow is a list of the products with test for upgrades\nMySQL Server 8.0.30\n", output);

      // In offline mode, update stops right after initialization with the offline message, as
      // EndsWith checks.
      home.Run(null, "community", "set", "--offline-mode=true");
      Assert.EndsWith("[Initialization] Finished\nOffline mode is on: nothing is downloaded.\n", home.Run(null, "community", "update").Output);
    }

    [Fact]
    public void StartUpRefreshesTheCatalogWhenTheServerAnswers()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // A plain status run against a live server reports the connection and the newer catalog
      // version, and its last-check date is not DateTime's default.
      var output = home.Run(null, "community", "status").Output;
      Assert.Contains("Connection found.", output);
      Assert.Contains("Version: 1.0.1", output);
      Assert.DoesNotContain("Last Check: 01/01/0001", output);
    }
  }
}
