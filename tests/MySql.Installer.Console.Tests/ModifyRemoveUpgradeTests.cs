/*
 * Exercises modify, remove and upgrade on homes that DownloadServer.HomeWith prepares by
 * installing each named product in its own silent run against the shared stub server. Each test
 * then runs further commands in that home and checks the output, the exit code or the files left
 * in Program Files, Data and installed-products.json. Modify runs without --silent and with no
 * input print the current feature tree, and later checks read the saved feature state back from
 * that output.
 */
namespace MySql.Installer.Console.Tests
{
  public class ModifyRemoveUpgradeTests : IClassFixture<DownloadServer>
  {
    private readonly DownloadServer _server;

    public ModifyRemoveUpgradeTests(DownloadServer server)
    {
      _server = server;
    }

    [Fact]
    public void ModifyAddsAndRemovesFeatures()
    {
      using var home = _server.HomeWith("workbench:MAIN", "server;8.0.30");
      // + adds a feature; a product named without changes is not modified at all.
      var output = home.Run(null, "community", "modify", "workbench:+SAMPLES", "server", "--silent").Output;
      Assert.Contains("Modifying MySQL Workbench 8.0.31", output);
      Assert.DoesNotContain("Modifying MySQL Server", output);
      // modify without --silent and with empty input prints the feature tree, where [X] marks an
      // installed feature.
      Assert.Contains("   [X] ---Samples\n", home.Run(null, "community", "modify", "workbench").Output);

      // - removes and + adds in one spec; the y answers the confirmation, and the plan marks
      // removed features as To Be Removed.
      output = home.Run("y\n", "community", "modify", "server;8.0.30:-DOCUMENTATION;+DEVEL").Output;
      Assert.Contains("The following modifications will occur to the product(s)\nMySQL Server 8.0.30:\n   [X] ---MySQL Server(Required)\n", output);
      Assert.Contains("   [X] ---Documentation  **To Be Removed**", output);
      output = home.Run(null, "community", "modify", "server").Output;
      Assert.Contains("Selected Packages", output);
      Assert.Contains("   [X] ---Development Components\n   [ ] ---Documentation\n", output);
    }

    [Fact]
    public void ModifyRefusesChangesItCannotMake()
    {
      using var home = _server.HomeWith("server;8.0.30");
      // A feature without a + or - sign is refused with exit code 1.
      var (code, output) = home.Run(null, "community", "modify", "server:DEVEL", "--silent");
      Assert.Equal(1, code);
      Assert.Contains("There is no Feature to DEVEL for this product", output);
      Assert.Contains("No matching features NOPE for MySQL Server 8.0.30", home.Run(null, "community", "modify", "server:-NOPE", "--silent").Output);
      // Removing a required feature is refused before anything changes, so the saved file still
      // has no feature marked as not installed.
      output = home.Run(null, "community", "modify", "server:-MAIN", "--silent").Output;
      Assert.Contains("a required feature cannot be removed", output);
      Assert.DoesNotContain("Modifying", output);
      Assert.DoesNotContain("\"Installed\": false", File.ReadAllText(home.File("installed-products.json")));
    }

    [Fact]
    public void RemoveUninstallsAProduct()
    {
      using var home = _server.HomeWith("workbench");
      // Remove deletes the install folder and the record, so a second remove finds no matching
      // product.
      Assert.Contains("Removing MySQL Workbench 8.0.31", home.Run(null, "community", "remove", "workbench", "--silent").Output);
      Assert.False(Directory.Exists(home.File("Program Files", "MySQL Workbench 8.0")));
      Assert.Contains("No MySQL products installed.", home.Run(null, "community", "status").Output);
      Assert.Contains("No matching products were found for workbench.", home.Run(null, "community", "remove", "workbench", "--silent").Output);
    }

    [Fact]
    public void RemovingAServerAsksWhetherItsDataGoesToo()
    {
      // The spec adds a third part, port=3307, after the * feature choice; the server's data
      // directory is under the home's Data folder.
      using var home = _server.HomeWith("server;8.0.30:*:port=3307");
      var data = home.File("Data", "MySQL Server 8.0");
      // Of the two answers, the second goes to the data directory question, whose default is N, so
      // n keeps the folder.
      Assert.Contains("Removing data directory of MySQL Server 8.0.30, Y/N (N)? ", home.Run("y\nn\n", "community", "remove", "server").Output);
      Assert.True(Directory.Exists(data));

      home.Run(null, "community", "install", "server;8.0.30", "--silent");
      // --keep-datadir keeps the folder without asking, while the final run answers y twice and
      // the folder is deleted.
      home.Run(null, "community", "remove", "server", "--keep-datadir", "--silent");
      Assert.True(Directory.Exists(data));

      home.Run(null, "community", "install", "server;8.0.30", "--silent");
      home.Run("y\ny\n", "community", "remove", "server");
      Assert.False(Directory.Exists(data));
    }

    [Fact]
    public void RemoveAllTakesEveryProductOfTheLicence()
    {
      using var home = _server.HomeWith("server;8.0.30", "workbench");
      // * must stand alone: with another product after it, the command exits with 2.
      var (code, output) = home.Run(null, "community", "remove", "*", "server", "--silent");
      Assert.Equal(2, code);
      Assert.Contains("Invalid number of arguments for remove command", output);

      home.Run(null, "community", "remove", "*", "--silent");
      // Removing * leaves an empty JSON array as the installed-products record.
      Assert.Equal("[]", File.ReadAllText(home.File("installed-products.json")));
    }

    [Fact]
    public void UpgradeReplacesTheServerAndKeepsItsFeaturesAndSettings()
    {
      // The server is installed with MAIN and DEVEL only and then configured on port 3307 before
      // the upgrade.
      using var home = _server.HomeWith("server;8.0.30:MAIN;DEVEL");
      home.Run(null, "community", "configure", "server:port=3307", "--silent");
      // The spec gives the installed name;version, then the target version after the colon.
      var (code, output) = home.Run(null, "community", "upgrade", "server;8.0.30:8.0.31", "--silent");
      Assert.Equal(0, code);
      Assert.Contains("Downloading MySQL Server 8.0.31", output);
      Assert.Matches(@"Upgrading MySQL Server 8\.0\.31\.+\nDone", output);
      // The port in the data directory's my.ini survives the upgrade, and status no longer shows
      // the old version.
      Assert.Contains("port=3307", File.ReadAllText(home.File("Data", "MySQL Server 8.0", "my.ini")));

      output = home.Run(null, "community", "status").Output;
      Assert.Contains("MySQL Server 8.0.31", output);
      Assert.DoesNotContain("8.0.30", output);
      // The feature tree after the upgrade keeps DEVEL and leaves Documentation unselected, as at
      // install.
      Assert.Contains("   [X] ---Development Components\n   [ ] ---Documentation\n", home.Run(null, "community", "modify", "server").Output);
    }

    [Fact]
    public void UpgradeSaysWhenThereIsNothingToUpgradeTo()
    {
      using var home = _server.HomeWith("server;8.0.30", "workbench");
      // With no target given, upgrade exits with 1 here, while the * run at the end upgrades the
      // same server to 8.0.31.
      var (code, output) = home.Run(null, "community", "upgrade", "server", "--silent");
      Assert.Equal(1, code);
      Assert.Contains("Found no valid target version to upgrade MySQL Server 8.0.30 to.", output);
      (code, output) = home.Run(null, "community", "upgrade", "server:9.9", "--silent");
      Assert.Equal(1, code);
      Assert.Contains("Found no products that have matching versions for MySQL Server 8.0.30:9.9.", output);
      // --continue turns the unmatched target into exit code 0.
      Assert.Equal(0, home.Run(null, "community", "upgrade", "server:9.9", "--silent", "--continue").ExitCode);
      Assert.Contains("Found no products to upgrade MySQL Workbench 8.0.31 to.", home.Run(null, "community", "upgrade", "workbench:!", "--silent").Output);

      // * tries both installed products in one run, upgrading the server and reporting that the
      // workbench has nothing to upgrade to.
      output = home.Run(null, "community", "upgrade", "*", "--silent").Output;
      Assert.Matches(@"Upgrading MySQL Server 8\.0\.31\.+\nDone", output);
      Assert.Contains("Found no products to upgrade MySQL Workbench 8.0.31 to.", output);
    }
  }
}
