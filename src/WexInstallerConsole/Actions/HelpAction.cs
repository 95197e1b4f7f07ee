/*
 * Lists every command's one-line summary, or prints the detailed help of the command whose keyword
 * is given as the first argument.
 */
using System.Collections.Generic;
using System.Linq;

namespace WexInstallerConsole.Actions
{
    public class HelpAction : BaseAction
    {
        public HelpAction()
        {
            Keywords = new string[1] { "help" };
            CommandHelp = "Help      - Provides list of available commands.";
        }

        /// <summary>
        /// Overrides the base flow, so no elevation check and no switch parsing happen, and the
        /// result is always Success.
        /// </summary>
        public override ResultCode DoAction()
        {
            if (Arguments.Count() == 0)
            {
                ShowHelp();
            }
            else
            {
                List<BaseAction> actions = BaseAction.GetAll();
                // Keywords are compared exactly, so lowercasing the argument only matches keywords
                // written in lowercase; an unknown keyword prints nothing.
                string keyword = Arguments[0].ToLower();
                foreach (BaseAction action in actions)
                {
                    if (action.Keywords.Contains(keyword))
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
            // GetAll includes HelpAction itself, so "Help" appears in its own list.
            List<BaseAction> actions = BaseAction.GetAll();
            System.Console.WriteLine("The following commands are available:" + System.Environment.NewLine);
            foreach (BaseAction action in actions)
            {
                System.Console.WriteLine(action.CommandHelp);
            }
        }
    }
}
