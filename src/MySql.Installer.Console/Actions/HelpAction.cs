/*
 * Implements the help command. It prints every action's one-line summary, or detailed help for one
 * action named through the -action option or as the first argument. The action list is built once
 * in the static constructor, and the instance constructor derives the allowed -action values from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MySql.Installer.Console.Enums;
using MySql.Installer.Console.Properties;

namespace MySql.Installer.Console.Actions
{
  public class HelpAction : BaseAction
  {
    /// <summary>
    /// A list of all defined actions
    /// </summary>
    private static List<BaseAction> _actions;
    /// <summary>
    /// A required-value option whose allowed values are "all" plus each action's first keyword
    /// without its leading dashes.
    /// </summary>
    private ActionOption _actionName;

    /// <summary>
    /// Runs once per process before any instance exists, so every HelpAction shares the same action
    /// list.
    /// </summary>
    static HelpAction()
    {
      _actions = GetAll();
    }

    public HelpAction()
    {
      Action = "Help";
      Keywords = new[] { "--help", "help" };
      CommandHelp = "Help      - Provides list of available commands.";
      HelpMessage = Resources.Help_Help;
      // Without an action list, no -action option is created.
      if (_actions == null)
      {
        return;
      }

      StringBuilder sb = new StringBuilder();
      foreach (BaseAction action in _actions)
      {
        sb.Append(action.Keywords[0].Replace("--", "") + ",");
      }

      // Each keyword is followed by a comma, so the last character is cut off; first keywords
      // --install and --list give "install,list," and then the allowed values "all,install,list".
      string value = sb.ToString();

      _actionName = new ActionOption("action", null, true, "all," + value.Substring(0, value.Length - 1));
      Options.Add(_actionName);
    }

    /// <summary>
    /// Performs the operations defined by this action
    /// </summary>
    /// <returns>Return code for the action.</returns>
    public override ResultCode DoAction()
    {
      if (!ParseOptions())
      {
        return Result;
      }

      if (_actionName.IsPresent)
      {
        // in case the caller provide -action with no value "mysql-installer.exe -help -action" the string value is null
        if (_actionName.Value == null)
        {
          return ResultCode.Error;
        }

        if (_actionName.Value.Equals("all", StringComparison.InvariantCultureIgnoreCase))
        {
          foreach (BaseAction action in _actions)
          {
            System.Console.WriteLine("------------ [" + action.Keywords[0].ToUpper() + "] ------------");
            action.ShowHelp();
            System.Console.WriteLine();
            System.Console.WriteLine();
          }

          return ResultCode.Success;
        }

        // The value is lowercased and must equal one of an action's keywords exactly, so both
        // "install" and "--install" find the install action.
        BaseAction actionToFind = _actions.Find(delegate(BaseAction action) { return action.Keywords.Contains(_actionName.Value.ToLower()); });
        // in case the user provide an action name such as mysql-installer.exe -help -action xxxx
        if (actionToFind == null)
        {
          return ResultCode.Error;
        }

        actionToFind.ShowHelp();
      }
      else
      {
        // A first argument that names no action prints nothing and still returns Success.
        if (!Arguments.Any())
        {
          ShowHelp();
        }
        else
        {
          string actionName = Arguments[0].ToLower();
          foreach (BaseAction action in _actions
                     .Where(action => action.Keywords.Contains(actionName)))
          {
            action.ShowHelp();
            break;
          }
        }
      }

      return ResultCode.Success;
    }

    public override void ShowHelp()
    {
      // The action list is fetched again here. Each action's CommandHelp line is printed, followed
      // by this action's own help message.
      List<BaseAction> actions = GetAll();
      System.Console.WriteLine(Resources.HelpActionCommandsAvailable);
      System.Console.WriteLine();
      foreach (BaseAction action in actions)
      {
        System.Console.WriteLine(action.CommandHelp);
      }

      System.Console.WriteLine();
      System.Console.WriteLine(HelpMessage);
    }
  }
}
