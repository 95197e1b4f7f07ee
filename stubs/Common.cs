// Stands in for Oracle's MySql.Installer.Core engine: its exception and package interface.
using System;
using MySql.Installer.Core.Enums;

namespace MySql.Installer.Core.Common
{
  /// <summary>An error of the engine; <see cref="InstallerError.NoError"/> marks one worth a retry.</summary>
  public class InstallerException : Exception
  {
    public InstallerException(InstallerError code, string message) : base(message)
    {
      InstallerErrorCode = code;
    }

    public InstallerError InstallerErrorCode { get; }
  }
}

namespace MySql.Installer.Core.Interfaces
{
  public interface IPackage
  {
    string NameWithVersion { get; }
  }
}
