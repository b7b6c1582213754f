/*
 * Compiles one module and collects the compiler's errors in a list the caller supplies.
 * ValidateRequest reads the module record. ExecuteModify writes the new compressed code into the
 * Module table inside the transaction and then recompiles. ExecuteForceRecompile compiles within
 * the transaction, and GetCompilerMessages compiles against unsaved buffers without writing
 * anything. Every path ends in CopyCompilerMessages, which appends to the shared list.
 */
using Velvizo.Database.Interfaces;
using System.Collections.Generic;
using Velvizo.ModelerEngine.Transport;
using System.Runtime.CompilerServices;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.SyntaxTree.Assistance;

#nullable enable

namespace Velvizo.ModelerEngine.Modules
{
    internal sealed class CompileCommandHelper
    {
        private readonly long _moduleId;
        /// <summary>
        /// Owned by the caller; this class only appends, so messages from earlier calls stay in the
        /// list.
        /// </summary>
        private readonly List<CompileErrorMessage> _messages;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompileCommandHelper(long moduleId, List<CompileErrorMessage> messages)
        {
            this._moduleId = moduleId;
            this._messages = messages;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModuleRecord ValidateRequest(IConnection db)
          => ModuleRecord.ReadFromSolution(db, this._moduleId);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExecuteModify(ITransaction tx, ModuleRecord record, string code)
        {
            // The code is stored before the recompile so the compile in the same transaction sees
            // it.
            StoreModuleRecord(tx, this._moduleId, code);
            this.ExecuteForceRecompile(tx, record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExecuteForceRecompile(ITransaction tx, ModuleRecord record)
        {
            // The compiler is stamped with the current time from the transaction's parent
            // connection.
            var compiler = new CompilerBridge(tx.Parent.GetCurrentTimeStamp());
            // The compile uses record.Id but messages are read for _moduleId; they agree when the
            // record came from ValidateRequest for this helper.
            compiler.AddObject(record.Id);

            compiler.Compile(tx);
            CopyCompilerMessages(compiler.GetParsedModule(this._moduleId), this._messages);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetCompilerMessages(IConnection db, IEnumerable<ModuleCompileBuffer> unsaved, long moduleId)
        {
            var compiler = new CompilerBridge(db.GetCurrentTimeStamp());

            // Submit unsaved changes to the compiler
            foreach (var buf in unsaved)
                compiler.AddObject(buf);

            // Added after the unsaved buffers, which supply the edited text of their modules.
            compiler.AddObject(moduleId);

            // Read messages
            compiler.GetCompileMessages(db);
            // Uses the moduleId parameter, the same module that was added to the compiler.
            CopyCompilerMessages(compiler.GetParsedModule(moduleId), this._messages);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyCompilerMessages(Module module, List<CompileErrorMessage> messages)
        {
            // One message per error in the parsed module; a module with no errors adds nothing.
            foreach (var error in module.Errors.List)
            {
                messages.Add(new CompileErrorMessage
                {
                    Col           = error.Token.Column,
                    ErrorMessage  = error.Description,
                    Length        = GetTextLength(error.Token.Text),
                    ObjectId      = module.Id,
                    ObjectName    = module.Name,
                    PackageName   = module.PackageName,
                    Row           = error.Token.Line,
                    ObjectType    = GetObjectType(module.ModuleType)
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static UserObjectType GetObjectType(Velvizo.Execution.Compiling.Deployment.Blocks.ModuleType type)
        {
            // Every module type other than Form is reported as Module.
            if (type == Velvizo.Execution.Compiling.Deployment.Blocks.ModuleType.Form)
                return UserObjectType.Form;

            return UserObjectType.Module;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetTextLength(string text)
        {
            // e.g. null or "" gives 0, "abc" gives 3.
            if (string.IsNullOrEmpty(text))
                return 0;

            return text.Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StoreModuleRecord(ITransaction tx, long moduleId, string code)
        {
            // Cells are keyed by column index: 1 holds the module id, 2 the compressed code; only
            // these two are passed to Update.
            var cells = new Dictionary<int, Cell>()
            {
                { 1, moduleId },
                { 2, Compression.Compress(code) }
            };

            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Module);

            var editor = tx.GetTable(tableId).Editor;
            editor.Update(cells);
        }
    }
}
