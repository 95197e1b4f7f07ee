/*
 * Base class for console commands. Each concrete subclass fills Keywords, CommandHelp, HelpMessage
 * and Switches in its constructor, and GetAll builds one fresh instance of every such subclass so
 * callers can pick one by keyword. DoAction shows help when no arguments are given and refuses to
 * run without elevation when RequiresElevation is set. Otherwise it calls ParseSwitches, which
 * records each switch's presence and value on its ActionSwitch object and strips the switch tokens
 * from Arguments, leaving only the plain arguments. Result is shared state: ParseSwitches and
 * FindSwitch write failures into it, and DoAction returns it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using WexInstaller.Core;

namespace WexInstallerConsole.Actions
{
    public abstract class BaseAction
    {
        public string CommandHelp;
        public string[] Keywords;
        protected ActionSwitch Silent;
        protected ActionSwitch MOSUser;
        protected ActionSwitch MOSPwd;
        protected ActionSwitch ContinueOnError;
        protected ResultCode Result;
        protected bool RequiresElevation;
        protected string Action;
        protected string HelpMessage;
        public List<string> Arguments { get; set; }
        public List<ActionSwitch> Switches = new List<ActionSwitch>();

        public virtual ResultCode DoAction()
        {
            if (Arguments.Count() == 0)
            {
                ShowHelp();
                return ResultCode.Success;
            }

            if (RequiresElevation && !Utilities.Elevated())
            {
                Console.WriteLine(Properties.Resources.RequiresElevation);
                return ResultCode.Error;
            }

            ParseSwitches();
            return Result;
        }

        public static List<BaseAction> GetAll()
        {
            // Reflection picks every non-abstract subclass in this assembly; each must have a
            // public parameterless constructor, and every call returns new instances.
            List<Type> actionTypes = Assembly.GetExecutingAssembly().GetTypes().Where(x => x.IsSubclassOf(typeof(BaseAction)) && !x.IsAbstract).ToList();
            var actions = new List<BaseAction>();
            foreach (Type actionType in actionTypes)
            {
                actions.Add((BaseAction)Activator.CreateInstance(actionType));
            }
            return actions;
        }

        protected void AddSilent()
        {
            Switches.Add(Silent = new ActionSwitch("-silent", false));
        }

        protected void AddMOSSwitches()
        {
            // The user switch exists only under the MOS license, so under other licenses
            // "-mos_user" is reported as not valid.
            if (InstallerConfiguration.License != LicenseType.MOS)
                return;

            Switches.Add(MOSUser = new ActionSwitch("-mos_user", true));
        }

        protected void ParseSwitches()
        {
            var validSwitches = new List<string>();
            foreach (string arg in Arguments)
            {
                if (!arg.StartsWith("-"))
                    continue;

                validSwitches.Add(arg);

                // Splitting on the first '=' only keeps any later '=' in the value:
                // "-mos_user=a=b" gives key "-mos_user" and value "a=b".
                string[] parts = arg.Split(new[] { '=' }, 2);
                string key = parts[0].ToLower();
                ActionSwitch argSwitch = FindSwitch(key);
                // An unknown switch stops parsing at once; FindSwitch has already set Result, and
                // no tokens are removed from Arguments.
                if (argSwitch == null)
                    return;

                argSwitch.IsPresent = true;
                if (argSwitch.RequiresValue)
                {
                    if (parts.Length != 2)
                    {
                        Console.WriteLine("Argument " + arg + " requires a value.");
                        Result = ResultCode.BadCommandLine;
                        return;
                    }

                    if (!argSwitch.ValidValue(parts[1]))
                    {
                        Console.WriteLine("'" + parts[1] + "' is not a valid value for '" + argSwitch.Key + "'");
                        Result = ResultCode.BadCommandLine;
                        return;
                    }
                    argSwitch.Value = parts[1];
                }
            }
            // Removal happens only after every token parsed, so the foreach over Arguments is
            // never modified while it runs.
            foreach (string item in validSwitches)
                Arguments.Remove(item);
        }
        
        private ActionSwitch FindSwitch(string key)
        {
            foreach (ActionSwitch s in Switches)
            {
                if (string.Compare(s.Key, key, true) == 0)
                    return s;
            }
            Console.WriteLine("Argument " + key + " not valid.");
            Result = ResultCode.Error;
            return null;
        }

        public virtual void ShowHelp()
        {
            // HelpMessage must be set by the subclass, because StringReader rejects null.
            var sr = new StringReader(HelpMessage);
            var line = sr.ReadLine();
            while (line != null)
            {
                // if the current line is marked '[C]' as community, then we're in MOS mode and need
                // to eliminate the [C] and show it.   Otherwise, eliminate the line
                if (line.EndsWith("[C]"))
                {
                    // For example "  -foo  Option[C]" is dropped under Community and printed as "
                    // -foo  Option" under any other license.
                    if (InstallerConfiguration.License == LicenseType.Community)
                        line = null;
                    else
                        line = line.Substring(0, line.Length - 3);
                }

                if (line != null)
                    Console.WriteLine(line);
                line = sr.ReadLine();
            }
        }
    }
}
