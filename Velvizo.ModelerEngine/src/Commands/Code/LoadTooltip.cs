/*
 * Builds a function-call tooltip for the code editor from the source text and caret position held
 * in Request. FunctionCallReader finds the call around the caret, and then a signature is looked
 * up. The lookup tries element methods first. After that it reads the identifier as a descriptor
 * and checks, in order, the standard library, the BuildOnParent call, functions of the module
 * being edited (parsed from the request source), and compiled functions of another module read
 * from the solution database. For some component, div and library calls, the signature is then
 * rebuilt from the parameters of a form named in the typed arguments. Request must be filled
 * before Execute, and the results land in Response.Tip and Response.Success.
 */
using System;
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.Services;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Front;

namespace Velvizo.ModelerEngine.Commands.Code
{
	public sealed class LoadTooltip : ICommand
	{
		private readonly Service _service;
		private readonly RequestInfo _request;
		private readonly ResponseInfo _response;
		/// <summary>
		/// Argument texts typed so far in the call, assigned only after a successful parse; the
		/// refine methods index into it, so they must run after ParseFunctionCall.
		/// </summary>
		private List<string> _typedParameters;

		public RequestInfo Request
		{
			get
			{
				return _request;
			}
		}

		public ResponseInfo Response
		{
			get
			{
				return _response;
			}
		}

		public IResponse GetResponse()
		{
			return Response;
		}

		internal LoadTooltip(Service service)
		{
			_request = new RequestInfo();
			_response = new ResponseInfo();
			_service = service;
		}

		public void Execute()
		{
			// Success is false when no call surrounds the caret or no signature resolves; Tip may
			// still hold the identifier and parameter number in the second case.
			Response.Success = ParseFunctionCall();
		}

		private bool ParseFunctionCall()
		{
			FunctionCallReader.Result result;
			var parser = new FunctionCallReader(Request.Source, Request.Position);
			if (!parser.Parse(out result))
				return false;
			Response.Tip.Identifier = result.Identifier;
			Response.Tip.IdentifierStartIndex = result.IdentifierStartIndex;
			Response.Tip.CurrentParameterNumber = result.CurrentParameter;
			_typedParameters = result.ParameterTexts;
			// The identifier and current parameter are stored before resolution, so the editor
			// gets them even if the signature lookup fails.
			return GetParameters(result.Identifier);
		}

		private bool GetParameters(string identifier)
		{
			// Element tooltips win over every descriptor-based lookup, so an element method
			// shadows a library or module function of the same name.
			var elementTooltip = new ElementTooltipBuilder(Request);
			CompiledSignature signature;
			if (elementTooltip.LoadElementTip(identifier, out signature))
			{
				Response.Tip.IsPublic = true;
				Response.Tip.Signature = signature;
				RefineComponentCall(elementTooltip.ElementType, elementTooltip.Method);
				return true;
			}
			Descriptor descriptor;
			if (Descriptor.TryParse(identifier, out descriptor))
			{
				if (StandardLibraryBuilder.IsStandardLibraryCall(descriptor))
					return GetStandardLibrary(descriptor);
				// BuildOnParent gets a fixed signature with one input parameter, ChildElement,
				// rather than one read from any module.
				if (identifier == "BuildOnParent")
					return BuildOnParentMessage();
				if (IsLocalCall(descriptor))
					return GetLocalCall(descriptor);
				else
					return GetModuleTooltip(descriptor);
			}
			return false;
		}

		private bool BuildOnParentMessage()
		{
			var signature = new CompiledSignature();
			signature.Parameters.Add(Parameter.Compile(ParameterSense.ParameterIn, 0, "ChildElement"));
			Response.Tip.Signature = signature;
			Response.Tip.IsPublic = true;
			return true;
		}

		private bool IsLocalCall(Descriptor descriptor)
		{
			// A bare name with no module part is treated as a function of the module being edited.
			if (string.IsNullOrEmpty(descriptor.ModuleName))
				return true;
			// For example, "Orders.Save" while editing module Orders is local, and so is
			// "Sales.Orders.Save" when the current package is Sales; "Sales.Other.Save" is not.
			return descriptor.ModuleName == Request.ModuleName && (string.IsNullOrEmpty(descriptor.PackageName) || descriptor.PackageName == Request.PackageName);
		}

		private bool GetModuleTooltip(Descriptor descriptor)
		{
			long moduleId;
			// GetCode runs only when the module exists and its type is Module, so a form of the
			// same name yields no tooltip.
			return GetModule(descriptor, UserObjectType.Module, out moduleId) && GetCode(moduleId, descriptor.Tail);
		}

		private bool GetModule(Descriptor descriptor, UserObjectType type, out long moduleId)
		{
			if (!string.IsNullOrEmpty(descriptor.PackageName))
				return GetGlobalModule(descriptor, type, out moduleId);
			else
				return GetLocalModule(descriptor, type, out moduleId);
		}

		private bool GetGlobalModule(Descriptor descriptor, UserObjectType type, out long moduleId)
		{
			moduleId = 0;
			long packageId;
			UserObjectType foundType;
			// The type check comes last, so moduleId may already be set even when the method
			// returns false.
			return BuildAutocompleteList.GetPackageId(_service, descriptor.PackageName, out packageId)
				&& ObjectAutocompleteBuilder.TryGetObjectId(_service, packageId, descriptor.ModuleName, out moduleId, out foundType) && type == foundType;
		}

		private bool GetLocalModule(Descriptor descriptor, UserObjectType type, out long moduleId)
		{
			UserObjectType foundType;
			return ObjectAutocompleteBuilder.TryGetObjectId(_service, Request.PackageId, descriptor.ModuleName, out moduleId, out foundType) && type == foundType;
		}

		private bool GetLocalCall(Descriptor descriptor)
		{
			// Parsing the current editor text lets local functions resolve even when they were
			// written after the last compile.
			var parsedModule = ParseModule();
			Function function;
			if (TryFindFunction(descriptor.Tail, parsedModule, out function))
			{
				Response.Tip.IsPublic = true;
				Response.Tip.Signature = BuildStubSignature(function);
				return true;
			}
			return false;
		}

		private Module ParseModule()
		{
			Module module;
			var parser = new Parser(Request.PackageId, Request.PackageName, Request.ModuleId, Request.ModuleName, new Language());
			parser.ParseModule(Request.Source, out module);
			return module;
		}

		private CompiledSignature BuildStubSignature(Function function)
		{
			var signature = new CompiledSignature
			{
				ReturnsValue = function.ReturnsValue
			};
			// Stub parameters carry only their sense and name, with index 0, because the parsed
			// tree gives no compiled type information.
			foreach (var parameter in function.Parameters)
				signature.Parameters.Add(Parameter.Compile(parameter.Sense, 0, parameter.Name));
			return signature;
		}

		private bool TryFindFunction(string tail, Module module, out Function function)
		{
			foreach (var locatedFunction in module.Functions.Values)
			{
				// The first name match wins, skipping the function whose header the caret is in,
				// so typing a declaration does not show a tooltip for itself.
				if (locatedFunction.TokenName.Text == tail && !DeclaringFunction(locatedFunction))
				{
					function = locatedFunction;
					return true;
				}
			}
			function = null;
			return false;
		}

		private bool DeclaringFunction(Function function)
		{
			var position = Request.Position;
			// With the name at char 10 and the body's opening token at 40, a caret at 25 counts as
			// declaring; a function without a body never does.
			return position > function.TokenName.CharIndex && function.Body != null && position < function.Body.OpeningToken.CharIndex;
		}

		private bool GetStandardLibrary(Descriptor descriptor)
		{
			var builder = new StandardLibraryBuilder(descriptor);
			var success = builder.LoadTooltip(Response.Tip);
			List<string> previous;
			// Refinement replaces the library signature only after the library tooltip loaded, so
			// a failed load is never overwritten.
			if (success && CanRefineLibraryCall(descriptor, out previous))
				RefineMethod(previous);
			return success;
		}

		private bool CanRefineLibraryCall(Descriptor descriptor, out List<string> previous)
		{
			// The prefix is always empty here, so the form name is expected as the first typed
			// argument.
			previous = new List<string>();
			return _typedParameters.Count > 0 && DescriptorIsRefinable(descriptor);
		}

		private bool DescriptorIsRefinable(Descriptor descriptor)
		{
			if (string.IsNullOrEmpty(descriptor.PackageName))
			{
				if (string.IsNullOrEmpty(descriptor.ModuleName))
					return descriptor.Tail == "Tuple" || descriptor.Tail == "NewTuple";
				if (descriptor.ModuleName == "Message")
					return descriptor.Tail == "Load" || descriptor.Tail == "Pick";
			}
			return false;
		}

		private bool GetCode(long moduleId, string functionName)
		{
			CompiledFunction function;
			if (GetFunction(moduleId, functionName, out function))
			{
				Response.Tip.IsPublic = function.Public;
				Response.Tip.Signature = function.Signature;
				return true;
			}
			return false;
		}

		private bool GetFunction(long moduleId, string functionName, out CompiledFunction function)
		{
			return GetCompiled(moduleId).Functions.TryGetValue(functionName, out function);
		}

		private CompiledModule GetCompiled(long moduleId)
		{
			// A connection is opened and disposed for every read, so each lookup of a compiled
			// module is a separate database round trip.
			using (IConnection connection = _service.OpenSolution())
				return StubSystemBuilder.ReadCompiledModule(connection, moduleId);
		}

		private void RefineComponentCall(HtmlElementType elementType, string method)
		{
			// Each case picks how many leading arguments precede the form name: none for Append
			// and Load, one for Insert, two for LoadComponent.
			switch (elementType)
			{
				case HtmlElementType.Component:
					if (method == "Append" || method == "Load")
						RefineAppendLoad();
					else if (method == "Insert")
						RefineInsert();
					break;
				case HtmlElementType.Div:
					if (method == "LoadComponent")
						RefineLoadComponent();
					break;
			}
		}

		private void RefineAppendLoad()
		{
			RefineMethod(new List<string>());
		}

		private void RefineInsert()
		{
			RefineMethod(new List<string> { "BuildOnParent" });
		}

		private void RefineLoadComponent()
		{
			RefineMethod(new List<string> { "To", "Component" });
		}

		private void RefineMethod(List<string> prefixParameters)
		{
			// With prefix ["BuildOnParent"] and typed ["parent", "MyForm"], index 1 picks
			// "MyForm"; if only one argument has been typed, the signature is left alone.
			if (_typedParameters.Count > prefixParameters.Count)
			{
				var index = prefixParameters.Count;
				var typed = _typedParameters[index];
				Descriptor descriptor;
				// An empty tail means the argument names a module itself, not one of its
				// functions, which is what a form reference looks like.
				if (Descriptor.TryParse(typed, out descriptor) && string.IsNullOrEmpty(descriptor.Tail))
				{
					long moduleId;
					CompiledModule function;
					if (GetModule(descriptor, UserObjectType.Form, out moduleId) && GetCompiledForm(moduleId, out function))
						RefineMethod(prefixParameters, typed, function);
				}
			}
		}

		private void RefineMethod(List<string> prefixParameters, string formName, CompiledModule compiled)
		{
			// For prefix ["To", "Component"], form "MyForm" and form parameters a, b, the result
			// is To, Component, MyForm, a, b; the prefix is inserted in reverse at position 0 so
			// it keeps its order.
			var signature = compiled.Form.GetParametersSignature();
			signature.Parameters.Insert(0, new SignatureParameterIn { Name = formName });
			for (var index = prefixParameters.Count - 1; index >= 0; index--)
			{
				var insertName = prefixParameters[index];
				var parameter = new SignatureParameterIn { Name = insertName };
				signature.Parameters.Insert(0, parameter);
			}
			Response.Tip.Signature = signature;
		}

		private bool GetCompiledForm(long moduleId, out CompiledModule function)
		{
			function = GetCompiled(moduleId);
			// The compiled module is returned even when it is not a form, but the caller uses it
			// only when this returns true.
			return function.Type == ModuleType.Form;
		}

		public class RequestInfo
		{
			public string Source { get; set; }

			public int Position { get; set; }

			public int LineStart { get; set; }

			public long ModuleId { get; set; }

			public long PackageId { get; set; }

			public string ModuleName { get; set; }

			public string PackageName { get; set; }

			public Dictionary<string, HtmlElementType> Elements { get; set; }
		}

		public class ResponseInfo : IResponse
		{
			public FunctionCallTooltip Tip { get; private set; }

			public bool Success { get; set; }

			public string UserErrorMessage { get; set; }

			public ResponseInfo()
			{
				// Tip is created here so the resolution methods can set its fields without null
				// checks.
				Tip = new FunctionCallTooltip();
			}
		}
	}
}
