using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Blocks
{

// A code block
public sealed class Block : IBlock {
    // The block statements
    public List<IStatement> Statements { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    // The opening token
    public IToken OpeningToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The closing token
    public IToken ClosingToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // Compile the block
    [MethodImpl(MethodImplOptions.NoInlining)] public CompiledBlock CompileBlock(FunctionCompileContext context, BlockTypes type) {
        // Create a block compiler
        var compiler = new BlockCompiler(context, this);
        // Compile the block
        return compiler.Compile(type);
    }
    // Construct a block
    [MethodImpl(MethodImplOptions.NoInlining)] public Block() {
        // Statements starts empty and is never replaced from outside, so a block with no
        // statements is an empty list, never null.
        Statements = new List<IStatement>();
    }
}

}
