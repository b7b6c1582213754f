/*
 * Holds the state of a function-call tooltip: the called identifier, its start index, the
 * parameter being typed, its visibility and its compiled signature.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;

namespace Velvizo.ModelerEngine.Code
{
    public sealed class FunctionCallTooltip
    {
        public string Identifier { get; set; }
        public int CurrentParameterNumber { get; set; }
        public int IdentifierStartIndex { get; set; }
        public bool IsPublic { get; set; }
        public CompiledSignature Signature { get; set; }
    }
}
