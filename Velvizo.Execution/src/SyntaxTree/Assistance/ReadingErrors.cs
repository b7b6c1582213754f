/*
 * Collects reading errors in order, each tied to a non-null token and a message. Add appends an
 * entry and InsertAt places one at a given position. Both reject a null token through
 * CheckNullToken before storing anything. InsertFirst is InsertAt with index zero, and the two
 * helper methods build their messages from resources and then go through Add. List exposes the
 * stored entries to callers without a way to change them.
 */
using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using System.Globalization;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.SyntaxTree.Assistance
  {
  public sealed class ReadingErrors
    {
    private readonly List<ReadingError> _errors;
    /// <summary>
    /// Returns the backing list itself behind a read-only interface, so entries added later show up
    /// through it.
    /// </summary>
    public IReadOnlyList<ReadingError> List => _errors;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ReadingErrors() => _errors = new List<ReadingError>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Add(IToken token, string text)
      {
      CheckNullToken(token);
      _errors.Add(new ReadingError { Token = token, Description = text });
      }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void CheckNullToken(IToken token)
      {
      // A null token throws InvalidOperationException. The text is never checked, so a null or
      // empty message is stored as given.
      if (token == null)
        throw new System.InvalidOperationException(Sentences.CannotBeNullOrEmpty.Inject(Constants.ParameterToken));
      }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void InsertFirst(IToken token, string text) => InsertAt(0, token, text);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void InsertAt(int index, IToken token, string text)
      {
      CheckNullToken(token);
      // List.Insert throws ArgumentOutOfRangeException when index is negative or greater than the
      // count, and an index equal to the count appends.
      _errors.Insert(index, new ReadingError { Token = token, Description = text });
      }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddDuplicateName(IToken token) => Add(token, Resources.ErrorDuplicateMemberName);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void AddParameterCountMismatch(IToken token, int expected, int actual)
      {
      // Both counts are formatted with the installed UI culture and fill the resource's
      // placeholders in order. For example, expected 2 and actual 3 become "2" and "3" in that
      // order.
      string description = string.Format(Resources.ErrorParameterCount, expected.ToString(CultureInfo.InstalledUICulture), actual.ToString(CultureInfo.InstalledUICulture));
      Add(token, description);
      }
    }
  }
