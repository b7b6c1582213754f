/*
 * Holds one reading error, which is the token it points at and its message text; ToString returns
 * that text unchanged.
 */
using Velvizo.Execution.Lexing;

namespace Velvizo.Execution.SyntaxTree.Assistance
  {
  public sealed class ReadingError
    {
    public IToken Token { get; set; }
    public string Description { get; set; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override string ToString() => Description;
    }
  }
