/*
 * Pairs a package with the value lists Configurator.TryToAdd accepted for it, so ConfigureProducts
 * can apply them again later.
 */
using System.Collections.Generic;
using WexInstaller.Core;
using WexInstaller.Core.Controllers;

namespace WexInstallerConsole
{
    public class PackageConfiguration
    {
        public Package Pacakge;

        public List<ValueList> ConfigData;
    }
}
