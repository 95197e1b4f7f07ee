// Stands in for Oracle's MySql.Installer.Core engine: the enumerations the console uses.
namespace MySql.Installer.Core.Enums
{
  public enum LicenseType { Community, Commercial }

  public enum PackageArchitecture { X86, X64, Any, Neutral }

  public enum PackageAction { Install, Modify, Remove, Upgrade }

  public enum PackageStatus { Working, Done, Failed }

  public enum ProxyMode { None, Automatic, Manual }

  public enum InstallerError { NoError, DownloadFailed }

  public enum ConfigurationType { InstallationConfiguration, ConfigureServer }

  public enum ConfigurationEventType { Information, NextStep, StepCompleted, Percent, Substep }

  public enum ConfigurationStepStatus { NotStarted, CompletedSuccesfully, Error }

  public enum ConfigState { NotConfigured, Completed, CompletedWithWarnings, Error }
}
