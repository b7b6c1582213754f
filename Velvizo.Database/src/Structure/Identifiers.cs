/*
 * Checks whether a name is an identifier: an ASCII letter first, then ASCII letters, digits or
 * underscores. Validate wraps that check with an error message. Its longer overload also rejects a
 * name already in a set of current names, unless it is the name being kept.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
  public static class Identifiers
  {
    public const string HelpText = "The name needs to start with a letter and then can have letters, underscores, and digits.";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsValidName(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        return false;
      }

      // Only A–Z and a–z count as letters, so accented and other Unicode letters fail; "a_1"
      // passes, while "1a" and "_a" fail.
      var validStartOfName = IsLetter(name[0]);

      // The loop stops at the first bad character, because validStartOfName then becomes false.
      for (var i = 1; validStartOfName && i < name.Length; i++)
      {
        validStartOfName = IsLetterOrDigit(name[i]) || name[i] == '_';
      }

      return validStartOfName;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsLetter(char c)
    {
      return
          c >= 'a' && c <= 'z' ||
          c >= 'A' && c <= 'Z';
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsDigit(char c)
    {
      return
          c >= '0' && c <= '9';
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsLetterOrDigit(char c)
    {
      return IsDigit(c) || IsLetter(c);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Validate(string name, out string errorMessage)
    {
      if (!IsValidName(name))
      {
        errorMessage = "The name needs to start with a letter and then can have letters, underscores, and digits.";
        return false;
      }

      errorMessage = "";
      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Validate(string name, string previousName, HashSet<string> currentNames, string typeName, out string errorMessage)
    {
      var duplicated = false;
      if (!Validate(name, out errorMessage))
      {
        return false;
      }

      // With no previous name, any match in currentNames is a duplicate. When a name is changed,
      // keeping the same name passes even though it is in the set; for example, previous "Orders"
      // with name "Orders" passes, but "Items" fails if the set holds "Items".
      if (string.IsNullOrEmpty(previousName))
      {
        duplicated = currentNames.Contains(name);
      }
      else if (previousName != name)
      {
        if (currentNames.Contains(name))
        {
          duplicated = true;
        }
      }

      if (duplicated)
      {
        errorMessage = $"There is already a {typeName} with that name.";
        return false;
      }

      errorMessage = "";
      return true;
    }
  }
}
