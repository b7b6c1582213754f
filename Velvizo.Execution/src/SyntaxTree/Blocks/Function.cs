/*
 * Holds a parsed function: its visibility, name and name token, whether it returns a value, its
 * parameter list and its body block.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Collections.Generic;

namespace Velvizo.Execution.SyntaxTree.Blocks
  {
  public sealed class Function
    {
    public bool Public { get; set; }
    public string Identifier { get; set; }
    public List<IParameter> Parameters { get; private set; }
    public bool ReturnsValue { get; set; }
    public IBlock Body { get; set; }
    public IToken TokenName { get; set; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Function(bool isPublic, string name, IToken tokenName, bool returnsValue)
      {
      Parameters = new List<IParameter>();
      Public = isPublic;
      Identifier = name;
      TokenName = tokenName;
      ReturnsValue = returnsValue;
      }

    /// <summary>
    /// Reads the closing token of Body, so it throws NullReferenceException if Body has not been
    /// set yet.
    /// </summary>
    public int LastCharIndex => Body.ClosingToken.CharIndex;
    }
  }
