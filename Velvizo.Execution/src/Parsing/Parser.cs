/*
 * Turns module or form source into a Module syntax tree, using the Language object to recognise
 * each top-level declaration. Both public entry points first run ParseCommon, which lexes the
 * source, points a fresh TokenReader at the module's error list and gathers every '$'-prefixed
 * token text into the externals set. They then loop over declarations until end of file.
 * Unrecognised input gets an error and the rest of that statement or line is skipped, so parsing
 * goes on and errors accumulate on the module. The externals set is never cleared, so one Parser
 * used for several sources collects the union of their externals.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Declares;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Parser for programs, forms and expressions
	/// </summary>
	public sealed class Parser
	{
		public Parser(long packageId, string packageName, long moduleId, string moduleName, Language lang)
		{
			_externals = new HashSet<string>();
			PackageId = packageId;
			PackageName = packageName;
			ModuleId = moduleId;
			ModuleName = moduleName;
			_lang = lang;
		}

		/// <summary>
		/// Generates AST for Modules starting from the provided source
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ParseModule(string source, out Module module)
		{
			module = new Module(ModuleType.Module, PackageId, PackageName, ModuleName, ModuleId);
			ParseCommon(source, module);
			ParseModule(module);
		}

		/// <summary>
		/// Generates AST for Forms starting from the provided source
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ParseForm(string code, CompiledFormSection attributes, out Module module)
		{
			module = new Module(ModuleType.Form, PackageId, PackageName, ModuleName, ModuleId) {Form = attributes};
			ParseCommon(code, module);
			ParseForm(module);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseCommon(string source, Module module)
		{
			var lexer = new Lexer(source, _lang.Vocabulary);
			// The reader writes errors straight into module.Errors, so every message from the
			// helper parsers ends up on the returned module.
			_reader = new TokenReader(lexer, module.Errors);
			module.FirstToken = _reader.GetToken(0);
			// Runs before any declaration is read and peeks at increasing offsets without
			// advancing, so the reader still stands at the first token when the declaration loop
			// starts.
			CollectExternalsCode();
		}

		/// <summary>
		/// Generates AST for Modules
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseModule(Module module)
		{
			var constantCount = 0;
			var functionCount = 0;
			var webServiceCount = 0;

			// Each kind of declaration is numbered from 1 in its own dictionary, in order of
			// appearance: a constant, a function and a second constant get keys 1, 1 and 2. The
			// order of the Try calls decides which reader gets the first look at each declaration.
			while (_reader.GetToken(0).TokenType != TokenTypes.TokenEOF)
			{
				if (_lang.TryReadConstant(_reader, out var constantDeclaration))
				{
					constantCount++;
					module.Constants.Add(constantCount, constantDeclaration);
				}
				else if (_lang.TryReadFunction(_reader, out var fnc))
				{
					functionCount++;
					module.Functions.Add(functionCount, fnc);
				}
				else if (_lang.TryReadWebservice(_reader, out var ws))
				{
					webServiceCount++;
					// A single web service declaration is enough to switch the whole module's type
					// to WebService.
					module.ModuleType = ModuleType.WebService;
					module.WebServices.Add(webServiceCount, ws);
				}
				else
				{
					SkipLineWithError("Function, webservice or constant declaration expected");
				}
			}
		}

		/// <summary>
		/// Generates AST for Forms
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseForm(Module module)
		{
			var constantCount = 0;
			var functionCount = 0;
			var eventCount = 0;

			// Form parameters are only read ahead of every other declaration.
			ParseOptionalFormParameters(module);

			while (_reader.GetToken(0).TokenType != TokenTypes.TokenEOF)
			{
				if (_lang.TryReadConstant(_reader, out var constantDeclaration))
				{
					constantCount++;
					module.Constants.Add(constantCount, constantDeclaration);
				}
				else if (_lang.TryReadFunction(_reader, out var fnc))
				{
					functionCount++;
					module.Functions.Add(functionCount, fnc);
				}
				else if (_lang.TryReadEvent(_reader, out var formEvent))
				{
					eventCount++;
					module.Events.Add(eventCount, formEvent);
				}
				else if (_lang.TryReadVariableDeclaration(_reader, out var variableDeclaration))
				{
					module.VariableDeclarations.Add(variableDeclaration);
				}
				else if (_reader.Position == 0)
				{
					SkipLineWithError("Function, event, global declaration or constant declaration expected");
				}
				else
				{
					SkipLineWithError("Function or event declaration expected");
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseOptionalFormParameters(Module module)
		{
			if (_lang.TryReadParameters(_reader, out var parameters))
			{
				module.FormParameters = parameters;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SkipLineWithError(string errorMsg)
		{
			var token = _reader.GetToken(0);
			_reader.Errors.Add(token, errorMsg);
			_reader.SkipStatementOrLine();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CollectExternalsCode()
		{
			var position = 0;
			var token = _reader.GetToken(0);

			while (token.TokenType != TokenTypes.TokenEOF)
			{
				var text = token.Text;

				if (!string.IsNullOrEmpty(text) && text[0] == '$')
				{
					if (!_externals.Contains(text))
					{
						_externals.Add(token.Text);
					}
				}

				position++;
				token = _reader.GetToken(position);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<string> GetExternals()
		{
			return _externals;
		}

		#region Private

		public long PackageId { get; set; }
		public string PackageName { get; set; }
		public long ModuleId { get; set; }
		public string ModuleName { get; set; }

		private readonly Language _lang;
		private readonly HashSet<string> _externals;
		private TokenReader _reader;

		#endregion
	}
}
