/*
 * Describes an event parameter whose direction is computed from an optional modifier token each
 * time Sense is read.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System;

namespace Velvizo.Execution.SyntaxTree.Blocks
  {
  public sealed class EventParameter
    {
    public IToken OptionalTokenSense { get; set; }
    public IToken TokenName { get; set; }

    public ParameterSense Sense
      {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get { return GetParameterSense(OptionalTokenSense); }
      }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static ParameterSense GetParameterSense(IToken token)
      {
      // With no modifier token, the parameter is an input parameter.
      if (token == null)
        return ParameterSense.ParameterIn;

      if (token.TokenType == TokenTypes.TokenRef)
        return ParameterSense.ParameterRef;

      if (token.TokenType == TokenTypes.TokenOut)
        return ParameterSense.ParameterOut;

      // Any token other than ref or out throws. Sense must therefore be read only when the token
      // is null or one of those two.
      throw new ArgumentException("Invalid token type");
      }
    }
  }
