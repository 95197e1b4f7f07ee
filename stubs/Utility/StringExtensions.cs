// Stands in for Oracle's MySql.Utility library: string helpers.
using System.Collections.Generic;
using System.Text;

namespace MySql.Utility.Classes
{
  public static class StringExtensions
  {
    /// <summary>
    /// Splits on the separator outside double quotes. A token wholly in quotes loses them and its \" become ";
    /// other tokens are kept as they are.
    /// </summary>
    public static IEnumerable<string> SplitWithTokenizer(this string text, string separator)
    {
      var tokens = new List<string>();
      var current = new StringBuilder();
      bool quoted = false;
      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];
        if (c == '\\' && i + 1 < text.Length && text[i + 1] == '"')
        {
          current.Append("\\\"");
          i++;
          continue;
        }

        if (c == '"')
          quoted = !quoted;
        if (!quoted && string.CompareOrdinal(text, i, separator, 0, separator.Length) == 0)
        {
          Add(tokens, current.ToString());
          current.Clear();
          i += separator.Length - 1;
          continue;
        }

        current.Append(c);
      }

      Add(tokens, current.ToString());
      return tokens;
    }

    private static void Add(List<string> tokens, string token)
    {
      if (token.Length == 0)
        return;
      if (token.Length > 1 && token[0] == '"' && token[token.Length - 1] == '"' && !token.Substring(1, token.Length - 2).Replace("\\\"", string.Empty).Contains('"'))
        token = token.Substring(1, token.Length - 2).Replace("\\\"", "\"");
      tokens.Add(token);
    }
  }
}
