/*
 * Describes one console switch: its key, whether it needs a value, the parsed value and presence,
 * and an optional list of allowed values.
 */
using System;
using System.Linq;

namespace MySql.Installer.Console.Actions {
public class ActionSwitch {
 public string Key;
 public bool RequiresValue;
 public string Value;
 public bool IsPresent;
 public string[] PossibleValues;

 public ActionSwitch(string key, bool reqValue, string possibleValues = null) {
  Key = key;
  RequiresValue = reqValue;
  if(!string.IsNullOrEmpty(possibleValues)) PossibleValues = possibleValues.Split(new[] {','});
 }

 public bool ValidValue(string value) {
  // With no list, any value passes; otherwise matching ignores case, so "Yes" fits "yes".
  return PossibleValues == null || PossibleValues.Any(pv => string.Equals(value, pv, StringComparison.CurrentCultureIgnoreCase));
 }
}
}
