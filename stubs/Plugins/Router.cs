// Stands in for Oracle's MySql.Installer.Plugins.Router plug-in: the router's configuration writes mysqlrouter.conf
// into the router's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using MySql.Installer.Core.Controllers;

namespace MySql.Installer.Plugins.Router
{
  public class RouterSettings : ControllerSettings
  {
    /// <summary>Whether the router is to be bootstrapped against a cluster.</summary>
    public bool ConfigureRouter { get; set; }
  }

  public class RouterController : ProductConfigurationController
  {
    public RouterController()
    {
      Settings = new RouterSettings();
      Settings.Items.Add(new Setting("port", "The TCP port for classic read-write connections.", typeof(int), 6446));
      Settings.Items.Add(new Setting("cluster_admin_user", "The cluster's administrator account.", typeof(string), null, "cluster_user"));
      Settings.Items.Add(new Setting("cluster_admin_password", "The password of the cluster's administrator.", typeof(string), null, "cluster_password", "cluster_pwd"));
    }

    public new RouterSettings Settings
    {
      get => (RouterSettings)base.Settings;
      private set => base.Settings = value;
    }

    protected override List<ConfigurationStep> CreateConfigurationSteps()
    {
      var steps = new List<ConfigurationStep>();
      if (Settings.ConfigureRouter)
        steps.Add(new ConfigurationStep("Bootstrapping the router", WriteConfigurationFile));
      return steps;
    }

    private void WriteConfigurationFile()
    {
      Directory.CreateDirectory(DataDirectory);
      File.WriteAllText(Path.Combine(DataDirectory, "mysqlrouter.conf"),
        $"[metadata_cache]{Environment.NewLine}user={GetValue("cluster_admin_user")}{Environment.NewLine}{Environment.NewLine}" +
        $"[routing:read_write]{Environment.NewLine}bind_port={GetValue("port")}{Environment.NewLine}");
    }
  }
}
