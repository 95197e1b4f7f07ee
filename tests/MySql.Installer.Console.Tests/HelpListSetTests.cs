/*
 * Drives the built console through InstallerHome.Run for the help, list and set commands. It
 * checks the text printed, the exit codes and the settings.json left in the temporary home.
 * CatalogUrl is left null, so the console gets no catalog URL variable and works from the starter
 * catalog copied into each home. Each test builds and disposes its own home, but the runs inside
 * one test share it, so a set run changes what later runs in that test see.
 */
namespace MySql.Installer.Console.Tests
{
  public class HelpListSetTests
  {
    [Fact]
    public void HelpListsTheCommandsAndExplainsEach()
    {
      using var home = new InstallerHome();
      // The first argument of Run is the standard input text; null writes nothing and closes the
      // stream at once. The licence word comes before the command in each call in this file.
      var output = home.Run(null, "community", "help", "--silent").Output;
      Assert.Contains("The following commands are available", output);
      Assert.Contains("Upgrade   - Upgrades one or more of your installed programs.", output);

      var install = home.Run(null, "community", "help", "install").Output;
      Assert.Contains("--setup-type=<developer|server|client|full|custom>", install);
      // The MOS sign-in option is absent from the community help for install and present in the
      // commercial one, so the same help request is checked under both licence words.
      Assert.DoesNotContain("--mos-user", install);
      Assert.Contains("--mos-user", home.Run(null, "commercial", "help", "install").Output);

      var all = home.Run(null, "community", "help", "--action=all").Output;
      Assert.Contains("------------ [--SET] ------------", all);
      Assert.Contains("--reset-defaults", all);
      Assert.Contains("Provide the current installation status", home.Run(null, "community", "help", "--action=status").Output);
      Assert.Contains("list [search pattern]", home.Run(null, "community", "list", "--help").Output);
    }

    [Fact]
    public void ListFindsTheProductsOfTheCurrentLicence()
    {
      using var home = new InstallerHome();
      // The leading n answers the console's first question, server is then read as the search
      // pattern, and quit is sent as the next line; the count of 2 comes from the starter catalog.
      var output = home.Run("n\nserver\nquit\n", "community", "list").Output;
      Assert.Contains("Search results for pattern server: 2", output);
      Assert.Contains("MySQL Server 5.7.40 License=Community Architecture=X64", output);
      Assert.DoesNotContain("License=Commercial", output);
      // Without quit, standard input just ends after the pattern, and the run still exits with 0.
      Assert.Equal(0, home.Run("n\nserver\n", "community", "list").ExitCode);

      // --all lists without a pattern; 11 is the product count the starter catalog yields here.
      Assert.Contains("MySQL Installer found 11 products.", home.Run(null, "community", "list", "--all", "--silent").Output);

      // The name, version and architecture filters combine, narrowing the odbc matches to the
      // single 8.0.31 X86 entry.
      output = home.Run(null, "community", "list", "--name=odbc", "--version=8.0", "--arch=x86", "--silent").Output;
      Assert.Contains(": 1", output);
      Assert.Contains("Connector/ODBC 8.0.31 License=Community Architecture=X86", output);
    }

    [Fact]
    public void ListRefusesAnArchitectureItDoesNotKnow()
    {
      using var home = new InstallerHome();
      // Run returns the exit code and the combined stdout and stderr as a tuple, so the refusal is
      // checked both by code 1 and by the message naming the bad value.
      var (code, output) = home.Run(null, "community", "list", "--arch=arm", "--silent");
      Assert.Equal(1, code);
      Assert.Contains("Value arm is not valid for option --arch.", output);
    }

    [Fact]
    public void SetSavesEachOptionForTheNextRun()
    {
      using var home = new InstallerHome();
      // The URL list is wrapped in literal double quotes inside the argument. The invalid middle
      // entry is skipped with a message while the other two are kept. The proxy password p=w shows
      // that the value keeps everything after the first =.
      var output = home.Run(null, "community", "set", "--silent", "--offline-mode=true", "--catalog-update-days=3",
        "--connection-validation=manual", "--connection-validation-urls=\"http://127.0.0.1:8080/,nope,http://127.0.0.1:8081/\"",
        "--proxy-mode=manual", "--proxy-server=proxy.test", "--proxy-port=3128", "--proxy-username=ann", "--proxy-password=p=w").Output;
      Assert.Contains("-- Skipping \"nope\" it is not a valid catalog URL.", output);
      Assert.Contains("Console options updated", output);

      // Settings persist between runs: a later status run reads offline mode back, and
      // settings.json is checked for each stored value.
      output = home.Run(null, "community", "status").Output;
      Assert.Contains("Application is running in OFFLINE mode", output);
      var settings = File.ReadAllText(home.File("settings.json"));
      Assert.Contains("\"DaysToCheckForCatalogUpdates\": 3", settings);
      Assert.Contains("\"http://127.0.0.1:8081/\"", settings);
      Assert.Contains("\"ProxyPort\": 3128", settings);
      Assert.Contains("\"ProxyUserName\": \"ann\"", settings);
      Assert.Contains("\"ProxyPassword\": \"p=w\"", settings);

      // --reset-defaults puts the proxy mode back to Automatic and clears the URL list to null.
      output = home.Run(null, "community", "set", "--reset-defaults", "--silent").Output;
      Assert.Contains("Console options restored to default value.", output);
      settings = File.ReadAllText(home.File("settings.json"));
      Assert.Contains("\"ProxyMode\": \"Automatic\"", settings);
      Assert.Contains("\"InternetConnectionValidationUrls\": null", settings);
    }

    [Fact]
    public void SetRefusesValuesThatBreakItsRules()
    {
      using var home = new InstallerHome();
      // The catalog-update=false run two lines down is not asserted, but it changes the saved
      // state, and the days option is refused afterwards because of it, so the order of these runs
      // matters.
      Assert.Contains("Minimum days to check for catalog updates", home.Run(null, "community", "set", "--catalog-update-days=0", "--silent").Output);
      Assert.Contains("provided: abc for --catalog-update-days", home.Run(null, "community", "set", "--catalog-update-days=abc", "--silent").Output);
      home.Run(null, "community", "set", "--catalog-update=false", "--silent");
      Assert.Contains("are disabled, --catalog-update-days cannot be set", home.Run(null, "community", "set", "--catalog-update-days=2", "--silent").Output);

      // Without the enclosing quotes the URL list is refused outright, and a quoted list with no
      // valid entry is refused as a whole.
      Assert.Contains("must be enclosed by double quotes", home.Run(null, "community", "set", "--connection-validation=manual", "--connection-validation-urls=http://127.0.0.1:8080/", "--silent").Output);
      Assert.Contains("None of the URLs provided", home.Run(null, "community", "set", "--connection-validation=manual", "--connection-validation-urls=\"nope\"", "--silent").Output);
      // The port is parsed as a number and bounded by 65535, so 70000 and a non-number get
      // different messages.
      Assert.Contains("is higher than 65535", home.Run(null, "community", "set", "--proxy-mode=manual", "--proxy-port=70000", "--silent").Output);
      Assert.Contains("--proxy-port is invalid", home.Run(null, "community", "set", "--proxy-mode=manual", "--proxy-port=many", "--silent").Output);

      // An unknown option ends the run with exit code 1 and names the option.
      var (code, output) = home.Run(null, "community", "set", "--colour=blue", "--silent");
      Assert.Equal(1, code);
      Assert.Contains("option --colour", output);
      // After the refused runs the stored port is still -1, so none of the refused port values
      // reached settings.json.
      var settings = File.ReadAllText(home.File("settings.json"));
      Assert.Contains("\"DaysToCheckForCatalogUpdates\": 0", settings);
      Assert.Contains("\"ProxyPort\": -1", settings);
    }
  }
}
