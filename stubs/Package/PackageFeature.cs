// Stands in for Oracle's MySql.Installer.Core engine: a package's features, read from its package file
// (the stand-in for an MSI) or from the installed-products file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using MySql.Installer.Core.Classes;

namespace MySql.Installer.Core.Package
{
  public class PackageFeature
  {
    public string Name { get; set; }

    public string Title { get; set; }

    public bool Required { get; set; }

    public bool Installed { get; set; }

    [JsonIgnore]
    public bool ProposedInstalled { get; set; }

    /// <summary>Every feature of a package file stands for an MSI feature that holds components.</summary>
    [JsonIgnore]
    public bool HasComponents => true;

    public List<PackageFeature> Features { get; set; } = new List<PackageFeature>();

    public bool HasChanges()
    {
      return ProposedInstalled != Installed;
    }

    /// <summary>
    /// The features of a package file, when given its path; else those recorded, with their installed states,
    /// for the installed package of that id.
    /// </summary>
    public static List<PackageFeature> GetFeaturesForProduct(string pathOrId)
    {
      if (File.Exists(pathOrId))
        return XDocument.Load(pathOrId).Root.Elements("Feature").Select(FromXml).ToList();

      var record = InstalledProducts.Find(pathOrId);
      return record == null ? new List<PackageFeature>() : InstalledProducts.CopyFeatures(record.Features);
    }

    private static PackageFeature FromXml(XElement element)
    {
      return new PackageFeature
      {
        Name = (string)element.Attribute("name"),
        Title = (string)element.Attribute("title"),
        Required = (bool?)element.Attribute("required") ?? false,
        Features = element.Elements("Feature").Select(FromXml).ToList()
      };
    }
  }
}
