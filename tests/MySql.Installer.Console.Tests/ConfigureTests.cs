/*
 * Runs the console's configure and install commands end to end against homes built on one shared
 * download server, and checks both what they print and the files they leave behind. Each test
 * takes a disposable home, runs the console with optional standard input and its arguments, and
 * reads the exit code and output. The expected files come from the server and router plug-ins,
 * which write under Data in a folder named for the product's title and series. When that folder is
 * absent, a refused run configured nothing.
 */
namespace MySql.Installer.Console.Tests
{
  /// <summary>
  /// xUnit builds one DownloadServer for the whole class and passes that same instance to every
  /// test's constructor, so all tests draw their homes from one server.
  /// </summary>
  public class ConfigureTests : IClassFixture<DownloadServer>
  {
    private readonly DownloadServer _server;

    public ConfigureTests(DownloadServer server)
    {
      _server = server;
    }

    [Fact]
    public void ConfigureWritesTheServersSettingsOnce()
    {
      // HomeWith gives a home in which the listed products count as installed, and the using
      // declaration disposes it when the test ends.
      using var home = _server.HomeWith("server;8.0.30");
      // The text after "server:" sets two settings, split by semicolons, and --silent keeps the
      // run from prompting.
      var (code, output) = home.Run(null, "community", "configure", "server:port=3307;server_id=2", "--silent");
      Assert.Equal(0, code);
      Assert.Contains("Writing the configuration file", output);
      Assert.Contains("Configuration of MySQL Server 8.0.30 has completed successfully!", output);
      var ini = File.ReadAllText(home.File("Data", "MySQL Server 8.0", "my.ini"));
      // The plug-in ends its lines with Environment.NewLine, so these \n checks hold only where
      // that is a bare line feed.
      Assert.Contains("port=3307\nserver-id=2\n", ini);

      // The same values again must count as already applied, so the second run reports no changes
      // and starts no configuration.
      output = home.Run(null, "community", "configure", "server:port=3307;server_id=2", "--silent").Output;
      Assert.Contains("MySQL Server 8.0.30: There are no changes required.", output);
      Assert.DoesNotContain("Configuring", output);
    }

    [Fact]
    public void InstallAppliesTheConfigurationBlocksAfterInstalling()
    {
      using var home = new InstallerHome { CatalogUrl = _server.Url };
      // After product;version and *, colons split two blocks: port=3310 for the settings, and a
      // user block whose fields are split by semicolons.
      var output = home.Run(null, "community", "install", "server;8.0.31:*:port=3310:type=user;username=ann;password=pw", "--silent").Output;
      // Configuration may start only after the whole installation has finished.
      Assert.True(output.IndexOf("The installation has finished.") < output.IndexOf("Configuring MySQL Server 8.0.31"));
      Assert.Contains("port=3310", File.ReadAllText(home.File("Data", "MySQL Server 8.0", "my.ini")));
      // No host or role was given, so AddUser fills in % and DBA.
      Assert.Equal("ann@% DBA\n", File.ReadAllText(home.File("Data", "MySQL Server 8.0", "users.txt")));
    }

    [Fact]
    public void AUserBlockAddsTheUserWithoutItsPassword()
    {
      using var home = _server.HomeWith("server;8.0.30");
      // The missing password refuses the whole run, and even the port block is not written, so no
      // Data folder appears.
      Assert.Contains("MySQL Server 8.0.30 - The user bob needs a password.", home.Run(null, "community", "configure", "server:port=3308:type=user;username=bob", "--silent").Output);
      Assert.False(Directory.Exists(home.File("Data")));

      home.Run(null, "community", "configure", "server:port=3308:type=user;username=bob;password=secret;role=DBManager", "--silent");
      Assert.Equal("bob@% DBManager\n", File.ReadAllText(home.File("Data", "MySQL Server 8.0", "users.txt")));
      // Added users are recorded only by username, host and role, so the password must never reach
      // the installed-products file.
      Assert.DoesNotContain("secret", File.ReadAllText(home.File("installed-products.json")));
    }

    [Fact]
    public void ShowSettingsListsTheSettingsAndChangesNothing()
    {
      using var home = _server.HomeWith("server;8.0.30");
      // --show-settings only prints: each setting with its description, type name and default,
      // plus the user block's fields taken from their Description attributes.
      var output = home.Run(null, "community", "configure", "--show-settings", "server").Output;
      Assert.Contains("port: The TCP port the server listens on. [Int32, default: 3306]", output);
      Assert.Contains("username: The user's name (required).", output);
      Assert.False(Directory.Exists(home.File("Data")));

      using var clean = new InstallerHome { CatalogUrl = _server.Url };
      // For install, settings are shown even for a product that is not installed, and nothing gets
      // installed.
      output = clean.Run(null, "community", "install", "--show-settings", "server;8.0.31").Output;
      Assert.Contains("MySQL Server 8.0.31\nConfiguration Settings for products\n  port:", output);
      Assert.DoesNotContain("Installing", output);
      // A setup type with no product list shows the settings of that type's products, and
      // developer includes the router.
      output = clean.Run(null, "community", "install", "--setup-type=developer", "--show-settings").Output;
      Assert.Contains("MySQL Router 8.0.31\nConfiguration Settings for products\n  port:", output);
    }

    [Fact]
    public void ConfigureRefusesBadBlocksAndUnknownProducts()
    {
      using var home = _server.HomeWith("server;8.0.30", "workbench");
      Assert.Contains("Unknown setting \"colour\"", home.Run(null, "community", "configure", "server:colour=blue", "--silent").Output);
      Assert.Contains("The value \"abc\" of port is not a valid Int32.", home.Run(null, "community", "configure", "server:port=abc", "--silent").Output);
      // Two colon-separated blocks without a user type count as two configuration blocks, which is
      // refused.
      Assert.Contains("Multiple Configuration blocks", home.Run(null, "community", "configure", "server:port=3309:server_id=4", "--silent").Output);
      Assert.Contains("No matching products were found for router.", home.Run(null, "community", "configure", "router:port=1", "--silent").Output);
      Assert.Contains("There are no valid products on your list", home.Run(null, "community", "configure", "--silent").Output);
      // workbench is installed in this home, yet it has no settings for the block to set.
      Assert.Contains("This product has no configuration settings", home.Run(null, "community", "configure", "workbench:port=1", "--silent").Output);
      // None of the six refused runs above may have written a configuration file.
      Assert.False(Directory.Exists(home.File("Data")));

      // The old config block type is still applied after its warning, as the written port shows.
      var output = home.Run(null, "community", "configure", "server:type=config;port=3311", "--silent").Output;
      Assert.Contains("Value config in configurator is not a valid block type any more", output);
      Assert.Contains("port=3311", File.ReadAllText(home.File("Data", "MySQL Server 8.0", "my.ini")));
    }

    [Fact]
    public void RouterAsksForTheClusterAdminUnlessSilent()
    {
      using var home = _server.HomeWith("router");
      // Silent mode cannot ask for anything, so a missing cluster admin user or password refuses
      // the run.
      Assert.Contains("valid Cluster admin user", home.Run(null, "community", "configure", "router:port=6450", "--silent").Output);
      // cluster_user is an alias of cluster_admin_user, so this run gets past the user and fails
      // on the password.
      Assert.Contains("valid Cluster admin password", home.Run(null, "community", "configure", "router:port=6450;cluster_user=adm", "--silent").Output);
      Assert.False(Directory.Exists(home.File("Data")));

      // Without --silent, the console reads the user and the password from this standard input,
      // followed by a y answer.
      var output = home.Run("admin\nsecret\ny\n", "community", "configure", "router:port=6450").Output;
      Assert.Contains("Cluster admin user: Cluster Admin password: ", output);
      var conf = home.File("Data", "MySQL Router 8.0", "mysqlrouter.conf");
      Assert.Contains("user=admin", File.ReadAllText(conf));
      Assert.Contains("bind_port=6450", File.ReadAllText(conf));

      // The aliases cluster_user and cluster_pwd set both credentials silently, and the new port
      // replaces the old one in the rewritten file.
      home.Run(null, "community", "configure", "router:port=6451;cluster_user=adm;cluster_pwd=pw", "--silent");
      Assert.Contains("user=adm\n", File.ReadAllText(conf));
      Assert.Contains("bind_port=6451", File.ReadAllText(conf));
    }
  }
}
