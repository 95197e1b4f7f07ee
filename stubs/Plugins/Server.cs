// Stands in for Oracle's MySql.Installer.Plugins.Server plug-in: the server's configuration writes my.ini and the
// list of added users into the server's data folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Controllers;

namespace MySql.Installer.Plugins.Server
{
  /// <summary>The fields of a user block.</summary>
  public class ServerUser
  {
    [Description("The user's name (required).")]
    public string Username { get; set; }

    [Description("The user's password (required).")]
    public string Password { get; set; }

    [Description("The host the user connects from (default: %).")]
    public string Host { get; set; }

    [Description("The user's role (default: DBA).")]
    public string Role { get; set; }
  }

  public class ServerConfigurationController : ProductConfigurationController
  {
    private readonly List<ServerUser> _newUsers = new List<ServerUser>();

    public ServerConfigurationController()
    {
      Settings.Items.Add(new Setting("port", "The TCP port the server listens on.", typeof(int), 3306));
      Settings.Items.Add(new Setting("server_id", "The server's id in a replication topology.", typeof(int), 1));
      Settings.Items.Add(new Setting("root_password", "The password of the root account.", typeof(string), null));
    }

    /// <summary>Whether removing the server deletes its data folder.</summary>
    public bool RemoveDataDirectory { get; set; }

    public override bool CanAddUsers => true;

    public override bool AddUser(ValueList values, out string message)
    {
      var user = new ServerUser
      {
        Username = values["username"] as string,
        Password = values["password"] as string,
        Host = values["host"] as string ?? "%",
        Role = values["role"] as string ?? "DBA"
      };
      message = string.IsNullOrEmpty(user.Username) ? "A user block needs a username."
        : string.IsNullOrEmpty(user.Password) ? $"The user {user.Username} needs a password." : null;
      if (message != null)
        return false;
      _newUsers.RemoveAll(u => u.Username == user.Username && u.Host == user.Host);
      _newUsers.Add(user);
      return true;
    }

    public override bool HasConfigurationChanges()
    {
      return base.HasConfigurationChanges() || _newUsers.Count > 0;
    }

    protected override List<ConfigurationStep> CreateConfigurationSteps()
    {
      var steps = new List<ConfigurationStep> { new ConfigurationStep("Writing the configuration file", WriteConfigurationFile) };
      if (_newUsers.Count > 0)
        steps.Add(new ConfigurationStep("Creating user accounts", WriteUsers));
      return steps;
    }

    protected override List<ConfigurationStep> CreateRemoveSteps()
    {
      var steps = new List<ConfigurationStep>();
      if (RemoveDataDirectory)
        steps.Add(new ConfigurationStep("Removing the data directory", () =>
        {
          if (Directory.Exists(DataDirectory))
            Directory.Delete(DataDirectory, true);
        }));
      return steps;
    }

    protected override void RecordAppliedValues()
    {
      Record?.Users.AddRange(_newUsers.Select(u => new Dictionary<string, string> { ["username"] = u.Username, ["host"] = u.Host, ["role"] = u.Role }));
      _newUsers.Clear();
      base.RecordAppliedValues();
    }

    private void WriteConfigurationFile()
    {
      Directory.CreateDirectory(DataDirectory);
      File.WriteAllText(Path.Combine(DataDirectory, "my.ini"),
        $"[mysqld]{Environment.NewLine}port={GetValue("port")}{Environment.NewLine}server-id={GetValue("server_id")}{Environment.NewLine}datadir={DataDirectory}{Environment.NewLine}");
    }

    private void WriteUsers()
    {
      File.AppendAllLines(Path.Combine(DataDirectory, "users.txt"), _newUsers.Select(u => $"{u.Username}@{u.Host} {u.Role}"));
    }
  }
}
