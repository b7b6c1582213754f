/*
 * Holds the state of one running execution: function frames and variables, the return value, a
 * mutex, database cursors, the current event, the document, request and response, random numbers,
 * and named storage. It also resolves packages and modules.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Library;
using Velvizo.Execution.Node;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Execution.Services;
using Velvizo.Execution.Server;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Running
{
	public interface IExecutionContext
	{
		void DebugValue(Cell value);
		void DebugReference(TreeArray value);
		
		/// <summary>
		/// Frames are pushed here and removed with PopFunctionFrame; variablesCount gives the
		/// number of variable slots for the frame.
		/// </summary>
		void PushFunctionFrame(CompiledFunction function, int variablesCount);
		void PopFunctionFrame();

		/// <summary>
		/// Variables are addressed by a numeric id plus a local flag, so the same id can name
		/// different variables in the local and non-local stores.
		/// </summary>
		Cell GetVariableValue(int variableId, bool local);
		void SetVariableValue(int variableId, bool local, Cell value);
		ITreeArray GetArray(int variableId, bool local);
		ITreeArray GetPrepareArray(int variableId, bool local);
		void SetArray(int variableId, bool local, ITreeArray tree);
		void SetReturnValue(Cell value);
		Cell GetReturnValue();
		/// <summary>
		/// The mutex has three separate calls (ensure, acquire and release), and acquire and
		/// release work as a pair.
		/// </summary>
		void EnsureMutex();
		void AcquireMutex();
		void ReleaseMutex();
		void ReportBackgroundError(Exception e);
		void RegisterTask(Task task);
		IConnection Database { get; }
		/// <summary>
		/// Cursors are kept by name, and adding, fetching and removing one all use that same name
		/// as the key.
		/// </summary>
		void AddCursor(string cursorName, ICursor cursor);
		ICursor GetCursor(string cursorName);
		void RemoveCursor(string cursorName);
		List<string> UnloadStackDump();
		/// <summary>
		/// The current event is set, read and cleared through separate calls, and WithinEvent asks
		/// about it without fetching it.
		/// </summary>
		void SetCurrentEvent(CompiledEvent ev);
		bool WithinEvent();
		CompiledEvent GetCurrentEvent();
		void ClearCurrentEvent();
		bool HasDocument { get; }
		/// <summary>
		/// Takes the name of the operation that needs a document, as a counterpart to the
		/// HasDocument check.
		/// </summary>
		void VerifyHasDocument(string operation);
		void SetDocument(DocumentController document);
		DocumentController GetDocumentController();
		VirtualElement GetElementById(string elementId);
		ParameterBag CreateParameterBag(long targetId);
		string RedirectAddress { get; set; }
		int TimezoneOffset { get; set; }
		Random GetRandom();
		void SeedRandom(int seed);
		EmailBridge EmailBridge { get; }
		IHttpResponse GetResponse();
		IHttpRequest GetRequest();
		/// <summary>
		/// Returns a second context of the same interface.
		/// </summary>
		IExecutionContext CreateParallel();
		string GetBaseUrl();
		string GetSessionId();
		/// <summary>
		/// Store and Retrieve share one string-keyed store of Cell values.
		/// </summary>
		void Store(string name, Cell value);
		Cell Retrieve(string name);
		long GetPackage(string packageName);
		/// <summary>
		/// Modules are found by a package id plus a module name or id; the TryGetModule overloads
		/// report success through their bool result.
		/// </summary>
		CompiledModule GetModule(long packageId, string moduleName);
		CompiledModule GetModule(long packageId, long moduleId);
		bool TryGetModule(long packageId, long moduleId, out CompiledModule module);
		bool TryGetModule(string packageName, string moduleName, out CompiledModule module);
		Task<AccessGrant> StartEditing();
	}
}
