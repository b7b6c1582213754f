/*
 * Marks module functions as web service methods: the declaration's optional HTTP method is
 * evaluated once, then each listed identifier that names a function of the module has that method
 * recorded on it. The method falls back to POST when none is given, when it cannot be evaluated at
 * compile time, or when it is not made only of letters.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Compiling.Compilers
{
    internal sealed class WebserviceCompiler
    {
        public const string DefaultMethod = "POST";

        private readonly WebserviceDeclaration _declaration;
        private readonly ModuleCompileContext _context;
        public WebserviceCompiler(WebserviceDeclaration declaration, ModuleCompileContext context)
        {
            _declaration = declaration;
            _context = context;
        }
        public void Compile()
        {
            string method = GetMethod();
            foreach (var token in _declaration.Identifiers)
            {
                Compile(method, token);
            }
        }
        private string GetMethod()
        {
            if (_declaration.OptionalMethod == null)
            {
                return DefaultMethod;
            }
            else if (_declaration.OptionalMethod.CompileValue(_context, out Cell value))
            {
                string method = (string)value;
                if (IsValidMethod(method))
                {
                    // Example: "get" passes and is stored as "GET", while "GET2" or an empty
                    // string fails, adds an error and yields POST.
                    return method.ToUpperInvariant();
                }
                else
                {
                    _context.Errors.Add(_declaration.OptionalMethod.FirstToken, Constants.Errors_WsBadMethod);
                    return DefaultMethod;
                }
            }
            else
            {
                _context.Errors.Add(_declaration.OptionalMethod.FirstToken, Constants.Errors_WsValueCannotBeEvaluated);
                return DefaultMethod;
            }
        }

        private static bool IsValidMethod(string method)
        {
            if (string.IsNullOrEmpty(method))
            {
                return false;
            }
            foreach (var c in method)
            {
                if (!IsAZ(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only ASCII letters count, so digits or accented letters make the method invalid.
        /// </summary>
        private static bool IsAZ(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        private void Compile(string method, Lexing.IToken identifier)
        {
            if (string.IsNullOrEmpty(identifier.Text))
            {
                _context.Errors.Add(identifier, Constants.Errors_ExpectedIdentifier);
                return;
            }
            // Names with the internal prefix cannot be exposed as web services.
            if (identifier.Text.StartsWith(Constants.InternalVariablePrefix))
            {
                _context.Errors.Add(identifier, Constants.Errors_WsInternalName);
                return;
            }
            // An identifier that names no compiled function is passed over without an error here.
            if (_context.Compiling.Functions.TryGetValue(identifier.Text, out CompiledFunction root))
            {
                // A function that is already marked, by this declaration or an earlier one, keeps
                // its first method, and the repeat is reported.
                if (root.OptionalWebServiceMethod != null)
                {
                    _context.Errors.Add(identifier, Constants.Errors_WsDuplicate);
                    return;
                }
                root.OptionalWebServiceMethod = method.ToUpperInvariant();
            }
        }
    }
}
