using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MySql.Installer.Console.Enums;
using MySql.Installer.Console.Properties;
using MySql.Installer.Core.Classes;
using MySql.Installer.Core.Enums;

namespace MySql.Installer.Console.Actions
{
  /// <summary>
  /// Base for every console command. GetAll creates each concrete subclass through
  /// Activator.CreateInstance, so each subclass needs a public parameterless constructor.
  /// </summary>
  public abstract class BaseAction
  {
    /// <summary>
    /// Help option.
    /// </summary>
    protected ActionOption _help;

    /// <summary>
    /// Arguments passed to console
    /// </summary>
    public List<string> Arguments { get; set; }

    /// <summary>
    /// Command options
    /// </summary>
    public List<ActionOption> Options { get; protected set; }

    /// <summary>
    /// Command help
    /// </summary>
    public string CommandHelp { get; protected set; }

    /// <summary>
    /// Action keywords that calls this command
    /// </summary>
    public string[] Keywords { get; protected set; }

    /// <summary>
    /// Silent mode
    /// </summary>
    protected ActionOption Silent { get; set; }

    /// <summary>
    /// MOS user
    /// </summary>
    protected ActionOption MosUser { get; set; }

    /// <summary>
    /// MOS password
    /// </summary>
    protected ActionOption MosPassword { get; set; }

    /// <summary>
    /// Indicate if the action should continue on errors found instead of return with an error result
    /// </summary>
    protected ActionOption ContinueOnError { get; set; }

    /// <summary>
    /// Result for the action in course.
    /// </summary>
    protected ResultCode Result { get; set; }

    /// <summary>
    /// Indicates if the action requires elevation to be performed.
    /// </summary>
    protected bool RequiresElevation { get; set; }

    /// <summary>
    /// Action name
    /// </summary>
    protected string Action { get; set; }

    /// <summary>
    /// Holder for the Help message.
    /// </summary>
    protected string HelpMessage { get; set; }

    protected BaseAction()
    {
      // Options must exist before AddSilent appends to it. Subclass constructors run after this
      // and add their own options behind "silent" and "help".
      Options = new List<ActionOption>();
      _help = new ActionOption("help", null, false);
      AddSilent();
      Options.Add(_help);
    }

    /// <summary>
    /// Base method to perform an action in the console application.
    /// </summary>
    public virtual ResultCode DoAction()
    {
      // With no arguments the help is shown before the elevation check, so a bare command never
      // asks for elevation.
      if (!Arguments.Any())
      {
        ShowHelp();
        return ResultCode.Success;
      }

      if (RequiresElevation && !Utilities.Elevated())
      {
        System.Console.WriteLine(Resources.BaseActionRequiresElevation);
        return ResultCode.Error;
      }

      // ParseOptions removes every recognised "-" argument, so only positional arguments are left
      // in Arguments afterwards.
      if (!ParseOptions())
        return Result;

      if (_help.IsPresent)
      {
        ShowHelp();
        return ResultCode.Success;
      }
      return Result;
    }

    /// <summary>
    /// Gets all the commands that inherit from <see cref="BaseAction"/>
    /// </summary>
    /// <returns>List of <see cref="BaseAction"/></returns>
    public static List<BaseAction> GetAll()
    {
      // Each call creates a new instance of every non-abstract subclass, so all their constructors
      // run again.
      return Assembly.GetExecutingAssembly().GetTypes().Where(x => x.IsSubclassOf(typeof(BaseAction)) && !x.IsAbstract)
        .ToList()
        .Select(type => (BaseAction)System.Activator.CreateInstance(type)).ToList();
    }

    protected void AddSilent()
    {
      Options.Add(Silent = new ActionOption("silent", new[] { "-silent" }, false));
    }

    /// <summary>
    /// Adds MOS options to the options list
    /// </summary>
    protected void AddMosOptions()
    {
      // The MOS options exist only under a commercial license. Otherwise MosUser and MosPassword
      // stay null.
      if (InstallerConfiguration.License != LicenseType.Commercial)
        return;

      Options.Add(MosUser = new ActionOption("mos-user", new[] { "-mos_user" }, true));
      Options.Add(MosPassword = new ActionOption("mos-password", new[] { "-mos_password" }, true));
    }

    /// <summary>
    /// Parses options.
    /// </summary>
    /// <returns>True if the options are parsed correctly, false otherwise.</returns>
    protected bool ParseOptions()
    {
      // A null list fails without touching Result. An empty list succeeds and changes nothing.
      if (Arguments == null)
        return false;
      if (Arguments.Count == 0)
        return true;
      // Removal waits until the loop ends, because removing from Arguments while it is being
      // enumerated would throw.
      var optionsToRemove = new List<string>();
      foreach (var option in Arguments.Where(arg => arg.StartsWith("-")))
      {
        optionsToRemove.Add(option);
        // The split happens only at the first '=', so "--name=a=b" has the key "--name" and the
        // value "a=b".
        var optionToSearch = option.Split(new[] { '=' }, 2);
        var key = optionToSearch[0].ToLower();

        var actionOption = FindOption(key);
        if (actionOption == null)
        {
          // FindOption has already set Error; it is replaced here with BadCommandLine.
          Result = ResultCode.BadCommandLine;
          return false;
        }
        actionOption.IsPresent = true;
        if (actionOption.RequiresValue == false)
        {
          if (optionToSearch.Length > 1)
          {
            System.Console.WriteLine(string.Format(Resources.BaseActionOptionDoesNotRequireValue, actionOption.Key));
            Result = ResultCode.BadCommandLine;
            return false;
          }

          continue;
        }
        // "--key" with no '=' fails here. "--key=" passes an empty value on to ValidValue.
        if (optionToSearch.Length != 2)
        {
          System.Console.WriteLine(string.Format(Resources.BaseActionOptionRequiresValue, actionOption.Key));
          Result = ResultCode.BadCommandLine;
          return false;
        }
        if (actionOption.ValidValue(optionToSearch[1]) == false)
        {
          System.Console.WriteLine(Resources.BaseActionNotValidOptionValue, optionToSearch[1], actionOption.Key);
          Result = ResultCode.BadCommandLine;
          return false;
        }
        actionOption.Value = optionToSearch[1];
      }
      foreach (var option in optionsToRemove)
      {
        Arguments.Remove(option);
      }

      return true;
    }

    /// <summary>
    /// Finds an <see cref="ActionOption"/> by key or alias
    /// </summary>
    /// <param name="key"><see cref="ActionOption.Key"/> or <see cref="ActionOption.Aliases"/> to find.</param>
    /// <returns><see cref="ActionOption"/> that matches the key as a <see cref="ActionOption.Key"/> or <see cref="ActionOption.Aliases"/>, 
    /// otherwise returns null</returns>
    private ActionOption FindOption(string key)
    {
      // Key is compared ignoring case, while Aliases are matched through Contains.
      foreach (var option in Options.Where(s => s.Key.Equals(key, System.StringComparison.OrdinalIgnoreCase) || (s.Aliases.Contains(key))))
      {
        // A single-dash form still works, but it prints a deprecation notice naming the current
        // key.
        if (key.StartsWith("-") && !key.StartsWith("--"))
        {
          System.Console.WriteLine(string.Format(Resources.BaseActionDeprectedOptionName, option.Key));
        }
        return option;
      }
      System.Console.WriteLine(Resources.BaseActionOptionValueNotValid, key);
      Result = ResultCode.Error;
      return null;
    }

    /// <summary>
    /// Shows the help for the given console action.
    /// </summary>
    public virtual void ShowHelp()
    {
      var reader = new System.IO.StringReader(HelpMessage);
      var line = reader.ReadLine();
      while (line != null)
      {
        // Lines ending in "[C]" are dropped under the Community license. Otherwise the 3-character
        // marker is cut off, e.g. "x [C]" prints as "x ".
        if (line.EndsWith("[C]"))
          line = InstallerConfiguration.License == LicenseType.Community ? null : line.Substring(0, line.Length - 3);
        if (line != null)
          System.Console.WriteLine(line);
        line = reader.ReadLine();
      }
    }
  }
}
