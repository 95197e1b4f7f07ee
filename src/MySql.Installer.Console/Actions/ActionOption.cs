using System;
using System.Linq;

namespace MySql.Installer.Console.Actions
{
  /// <summary>
  /// Defines an action option.
  /// </summary>
  public class ActionOption
  {
    public string[] _possibleValues;

    /// <summary>
    /// Aliases for the key
    /// </summary>
    public string[] Aliases { get; private set; }

    /// <summary>
    /// True if the option is only for a commercial installation.
    /// </summary>
    public bool CommercialOnly { get; set; }

    /// <summary>
    /// True if the option is present on the command line.
    /// </summary>
    public bool IsPresent { get; set; }

    /// <summary>
    /// Option key.
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Holds minimun version to use this option
    /// </summary>
    public Version[] MinVersion { get; set; }

    /// <summary>
    /// Indicates if the option requires a value.
    /// </summary>
    public bool RequiresValue { get; private set; }

    /// <summary>
    /// Option value provided on the command line.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Contructor for the ActionOption class
    /// </summary>
    /// <param name="key">Name</param>
    /// <param name="aliases">Redefined key</param>
    /// <param name="requiresValue">id does it needs a value</param>
    /// <param name="possibleValues">which is it possible values for the <see cref="Value"/> option</param>
    public ActionOption(string key, string[] aliases = null, bool requiresValue = false, string possibleValues = null)
    {
      if (string.IsNullOrEmpty(key))
        throw new ArgumentNullException(key);

      Key = key.StartsWith("--") ? key : "--" + key;

      RequiresValue = requiresValue;

      if (!string.IsNullOrEmpty(possibleValues))
      {
        _possibleValues = possibleValues.Split(',');
      }
      if (aliases != null)
      {
        Aliases = aliases;
      }
      else
        Aliases = new string[0];
    }

    /// <summary>
    /// Check if the existing value respects the possibles values for the option.
    /// </summary>
    /// <param name="value">Value for the option <see cref="Value"/> </param>
    /// <returns></returns>
    public bool ValidValue(string value)
    {
      return _possibleValues == null || _possibleValues.Any(pv => string.Equals(value, pv, StringComparison.CurrentCultureIgnoreCase));
    }
  }
}
