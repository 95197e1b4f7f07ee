/*
 * Pairs a package with the value blocks to apply to it, as stored by Configurator.TryToAdd.
 */
using System.Collections.Generic;
using MySql.Installer.Core.Controllers;
using MySql.Installer.Core.Package;

namespace MySql.Installer.Console
{
  public class PackageConfiguration
  {
    public Package Pacakge;
    public List<ValueList> ConfigData;
  }
}
