/*
 * Holds a declared parameter and turns a direction, variable id and name into the matching
 * signature parameter object.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Blocks
  {
  public sealed class Parameter : IParameter
    {
    public string Name { get; set; }
    /// <summary>
    /// A new parameter defaults to input.
    /// </summary>
    public ParameterSense Sense { get; set; } = ParameterSense.ParameterIn;
    public int VariableId { get; set; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static ISignatureParameter Compile(ParameterSense sense, int variableId, string name)
      {
      // No error checking is available at this point,
      // ensure the source code is previously validated.

      if (sense == ParameterSense.ParameterIn)
        return new SignatureParameterIn { Name = name, VariableId = variableId };

      if (sense == ParameterSense.ParameterRef)
        return new SignatureParameterRef { Name = name, VariableId = variableId };

      // Any sense other than in or ref falls through to out, including values outside the defined
      // ones, so no input is rejected here.
      return new SignatureParameterOut { Name = name, VariableId = variableId };
      }
    }
  }
