namespace WexInstallerConsole.Actions
{
    public class ActionSwitch
    {
        public string Key;
        public bool RequiresValue;
        public string Value;
        public bool IsPresent;
        public string[] PossibleValues;

        /// <summary>
        /// A comma list such as "on,off" gives two allowed values. A null or empty list leaves
        /// PossibleValues null, so ValidValue accepts anything.
        /// </summary>
        public ActionSwitch(string key, bool reqValue, string possibleValues = null)
        {
            Key = key;
            RequiresValue = reqValue;
            if (!string.IsNullOrEmpty(possibleValues))
                PossibleValues = possibleValues.Split(',');
        }

        /// <summary>
        /// Matching ignores case, so "ON" matches an allowed "on".
        /// </summary>
        public bool ValidValue(string value)
        {
            // if we do not have any combinations, then no value must be needed or everything is ok
            if (PossibleValues == null)
                return true;

            // do a compare with our expected set
            foreach (string possibleValue in PossibleValues)
                if (value.ToLower() == possibleValue.ToLower())
                    return true;
            return false;
        }
    }
}
