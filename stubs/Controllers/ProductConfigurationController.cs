// Stands in for Oracle's MySql.Installer.Core engine: a product's configuration controller, its settings and steps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Enums;
using MySql.Utility.Classes.Logging;

namespace MySql.Installer.Core.Controllers
{
  public delegate void ConfigurationStatusChangeEventHandler(object sender, ConfigurationEventType type, string message);

  /// <summary>Named values of a configuration block, parsed from "name=value;name=value".</summary>
  public class ValueList : Hashtable
  {
    public bool Parse(string text)
    {
      foreach (var pair in text.Split(';', StringSplitOptions.RemoveEmptyEntries))
      {
        var parts = pair.Split('=', 2);
        if (parts.Length != 2 || parts[0].Trim().Length == 0)
          return false;
        this[parts[0].Trim().ToLowerInvariant()] = parts[1].Trim();
      }

      return Count > 0;
    }
  }

  /// <summary>A named configuration value with a description, a type and a default.</summary>
  public class Setting
  {
    public Setting(string name, string description, Type type, object defaultValue, params string[] aliases)
    {
      Name = name;
      Description = description;
      Type = type;
      Default = defaultValue;
      Aliases = aliases;
    }

    public string Name { get; }
    public string[] Aliases { get; }
    public string Description { get; }
    public Type Type { get; }
    public object Default { get; }
    public bool IsPassword => Name.EndsWith("password");

    /// <summary>The value set and not yet applied; null when none was set.</summary>
    public object Value { get; set; }
  }

  public class ControllerSettings
  {
    public List<Setting> Items { get; } = new List<Setting>();

    public Setting Find(string name)
    {
      return Items.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || s.Aliases.Contains(name, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>Lists the product settings, or the properties of the given type (the fields of a user block).</summary>
    public string GenerateHelpString(Type type)
    {
      var help = new StringBuilder();
      if (type == null)
      {
        foreach (var setting in Items)
          help.AppendLine($"  {setting.Name}{(setting.Aliases.Length > 0 ? " (" + string.Join(", ", setting.Aliases) + ")" : string.Empty)}: {setting.Description} [{setting.Type.Name}, default: {setting.Default}]");
        if (Items.Count == 0)
          help.AppendLine("  (none)");
      }
      else
      {
        foreach (var property in type.GetProperties())
          help.AppendLine($"  {property.Name.ToLowerInvariant()}: {property.GetCustomAttribute<DescriptionAttribute>()?.Description}");
      }

      return help.ToString().TrimEnd();
    }
  }

  public class ConfigurationStep
  {
    public ConfigurationStep(string description, Action execute)
    {
      Description = description;
      Execute = execute;
    }

    public string Description { get; }
    public Action Execute { get; }
    public ConfigurationStepStatus Status { get; set; }
  }

  /// <summary>The controller of a product with no configuration: no settings, no steps.</summary>
  public class ProductConfigurationController
  {
    protected List<ConfigurationStep> Steps = new List<ConfigurationStep>();

    public event EventHandler ConfigurationStarted;
    public event EventHandler ConfigurationEnded;
    public event ConfigurationStatusChangeEventHandler ConfigurationStatusChanged;
    public event EventHandler PackageUninstall;

    public Package.Package Package { get; set; }

    public ControllerSettings Settings { get; protected set; } = new ControllerSettings();

    public ConfigurationType ConfigurationType { get; set; }

    public ConfigurationStep CurrentStep { get; private set; }

    public ConfigState CurrentState { get; private set; }

    public virtual bool CanAddUsers => false;

    /// <summary>The recorded install folder, else where the package would be installed.</summary>
    public string InstallDirectory => Record?.InstallDirectory ?? Package.DefaultInstallDirectory;

    /// <summary>The product's data folder.</summary>
    public string DataDirectory => Path.Combine(InstallerConfiguration.HomeDirectory, "Data", $"{Package.Title} {Package.Series}");

    protected InstalledProduct Record => InstalledProducts.Find(Package.Id);

    public virtual bool AddUser(ValueList values, out string message)
    {
      message = "This product has no users.";
      return false;
    }

    /// <summary>Sets a named value, given as { name, value }; refuses an unknown name or a value of the wrong type.</summary>
    public bool SetConfigurationValue(string[] nameAndValue, out string message)
    {
      message = null;
      var setting = Settings.Find(nameAndValue[0]);
      if (setting == null)
      {
        message = Settings.Items.Count == 0
          ? $"This product has no configuration settings; \"{nameAndValue[0]}\" cannot be set."
          : $"Unknown setting \"{nameAndValue[0]}\".";
        return false;
      }

      try
      {
        setting.Value = Convert.ChangeType(nameAndValue[1], setting.Type);
        return true;
      }
      catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
      {
        message = $"The value \"{nameAndValue[1]}\" of {setting.Name} is not a valid {setting.Type.Name}.";
        return false;
      }
    }

    /// <summary>The value in force: the one set, else the one applied, else the default.</summary>
    public object GetValue(string name)
    {
      var setting = Settings.Find(name);
      return setting.Value ?? AppliedValue(setting);
    }

    public virtual bool HasConfigurationChanges()
    {
      return Settings.Items.Any(s => s.Value != null && (s.IsPassword || s.Value.ToString() != AppliedValue(s)?.ToString()));
    }

    public void UpdateConfigurationSteps()
    {
      Steps = CreateConfigurationSteps();
    }

    public bool HasConfigStepsForType(ConfigurationType type)
    {
      return Steps.Count > 0;
    }

    /// <summary>Runs the steps in order and records the applied values.</summary>
    public void Configure()
    {
      ConfigurationStarted?.Invoke(this, EventArgs.Empty);
      CurrentState = ConfigState.Completed;
      foreach (var step in Steps)
      {
        CurrentStep = step;
        ConfigurationStatusChanged?.Invoke(this, ConfigurationEventType.NextStep, step.Description);
        try
        {
          step.Execute();
          step.Status = ConfigurationStepStatus.CompletedSuccesfully;
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
        {
          Logger.LogException(exception);
          step.Status = ConfigurationStepStatus.Error;
          CurrentState = ConfigState.Error;
        }

        ConfigurationStatusChanged?.Invoke(this, ConfigurationEventType.StepCompleted, step.Description);
        if (CurrentState == ConfigState.Error)
          break;
      }

      if (CurrentState == ConfigState.Completed)
        RecordAppliedValues();
      ConfigurationEnded?.Invoke(this, EventArgs.Empty);
    }

    public void UpdateRemoveSteps()
    {
      Steps = CreateRemoveSteps();
    }

    /// <summary>Runs the remove steps, then lets the package be uninstalled.</summary>
    public void Remove()
    {
      foreach (var step in Steps)
        step.Execute();
      PackageUninstall?.Invoke(this, EventArgs.Empty);
    }

    protected virtual List<ConfigurationStep> CreateConfigurationSteps()
    {
      return new List<ConfigurationStep>();
    }

    protected virtual List<ConfigurationStep> CreateRemoveSteps()
    {
      return new List<ConfigurationStep>();
    }

    protected virtual void RecordAppliedValues()
    {
      var record = Record;
      foreach (var setting in Settings.Items.Where(s => s.Value != null))
      {
        if (record != null && !setting.IsPassword)
          record.Values[setting.Name] = setting.Value.ToString();
        setting.Value = null;
      }

      InstalledProducts.Save();
    }

    private object AppliedValue(Setting setting)
    {
      return Record != null && Record.Values.TryGetValue(setting.Name, out var value) ? value : setting.Default;
    }
  }
}
