/*
 * Renames a solution object inside one transaction: it checks the new name, updates the object
 * row, recompiles the object, and drops consumer dependencies when the type's helper reports
 * code-only consumers. Execute runs ValidateRequest against the connection first. Validation also
 * loads the object and caches its type in _objectType, which the later drop step reads, so
 * validation must come before ExecuteValidated. On failure, the first failing check's message goes
 * to the response and the transaction is rolled back. On success, Success is set and the
 * transaction is committed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;


namespace Velvizo.ModelerEngine.Commands.Solution
{
	// renames an object and recompiles it, dropping consumer dependencies where needed
	public sealed class RenameObject : ICommand
	{
		private readonly Service _service;

		private readonly RenameObject.RequestInfo _requestInfo;

		private readonly RenameObject.ResponseInfo _responseInfo;

		public RenameObject.RequestInfo Request
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _requestInfo;
			}
		}

		public RenameObject.ResponseInfo Response
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _responseInfo;
			}
		}

		/// <summary>
		/// Filled by ValidateRequest from the loaded record and read by
		/// DropConsumerDependenciesIfNeeded. It holds no meaningful value before validation has
		/// run.
		/// </summary>
		private UserObjectType _objectType;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IResponse GetResponse()
		{
			return Response;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal RenameObject(Service service)
		{
			_requestInfo = new RenameObject.RequestInfo();
			_responseInfo = new RenameObject.ResponseInfo();
			_service = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Execute()
		{
			using (IConnection connection = _service.OpenSolution())
			{
				using (ITransaction transaction = connection.BeginTransaction())
				{
					string errorMessage;
					if (ValidateRequest(connection, out errorMessage))
					{
						// If any step throws, Commit is not reached and Success is left false.
						ExecuteValidated(transaction);
						Response.Success = true;
						transaction.Commit();
					}
					else
					{
						Response.Success = false;
						Response.UserErrorMessage = errorMessage;
						transaction.Rollback();
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateRequest(IConnection db, out string errorMessage)
		{
			// The checks run in this order: reserved name, identifier syntax, then name
			// uniqueness. The first failure returns with its message.
			var objectRecord = ObjectRecord.LoadFromSolution(db, Request.ObjectId);
			_objectType = objectRecord.ObjectType;
			if (!CreateObjectRequest.ValidateReservedObjectName(Request.Name, out errorMessage))
			{
				return false; // error already set
			}
			if (!Identifiers.Validate(Request.Name, out errorMessage))
			{
				return false;
			}
			if (RequestedNameTaken(db, objectRecord))
			{
				errorMessage = ModelerExceptionMessages.ResourceManager_GetString(@"RenameObject_ObjectTypeNameTaken");
				return false;
			}
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool RequestedNameTaken(IConnection db, ObjectRecord record)
		{
			// Keeping the current name is never a clash; any other name must be free within the
			// object's own package. For example, "Order" renamed to "Order" returns false here,
			// while "Invoice" is checked with NameAvailable. The comparison is ordinal and
			// case-sensitive, so renaming to "order" still goes through the availability check.
			if (record.Name == Request.Name)
			{
				return false;
			}
			return !CreateObjectRequest.NameAvailable(db, record.PackageId, Request.Name);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ExecuteValidated(ITransaction tx)
		{
			// All three steps share the caller's transaction, so Execute commits the rename, the
			// recompile and any dependency drop together.
			RenameObjectRecord(tx);
			RecompileObject(tx);
			DropConsumerDependenciesIfNeeded(tx);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DropConsumerDependenciesIfNeeded(ITransaction tx)
		{
			// Only the helper's CodeOnlyConsumers flag is used, and it is derived from the type
			// cached during validation.
			var helper = DropObject.CreateHelper(_objectType, Request.ObjectId);
			if (helper.CodeOnlyConsumers)
				DropConsumers(tx);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RenameObjectRecord(ITransaction tx)
		{
			// Cells are keyed by column index. The new name goes in column 5 and its
			// upper-invariant form in column 9 (for example, "Order" becomes "ORDER"). Column 7
			// gets the current UTC time.
			var row = new Dictionary<int, Velvizo.Extensibility.Operation.Cell>
			{
				{1, Request.ObjectId},
				{5, Request.Name},
				{7, DateTime.UtcNow},
				{9, Request.Name.ToUpperInvariant()},
			};
			var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
			tx.GetTable(tableId).Editor.Update(row);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RecompileObject(ITransaction tx)
		{
			// Only this object is added to the bridge. The bridge is stamped with the connection's
			// current time, not the DateTime.UtcNow written to the row.
			var compilerBridge = new CompilerBridge(tx.Parent.GetCurrentTimeStamp());
			compilerBridge.AddObject(Request.ObjectId);
			compilerBridge.Compile(tx);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DropConsumers(ITransaction tx)
		{
			var task = new DependencyDropper(tx, Request.ObjectId);
			task.Run();
		}

		public class RequestInfo
		{
			private Int64 objectId;
			public Int64 ObjectId
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return objectId;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					objectId = value;
				}
			}

			private string name;
			public string Name
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return name;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					name = value;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public RequestInfo()
			{
			}
		}

		public class ResponseInfo : IResponse
		{
			private bool success;
			public bool Success
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return success;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					success = value;
				}
			}

			private string userErrorMessage;
			public string UserErrorMessage
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return userErrorMessage;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					userErrorMessage = value;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ResponseInfo()
			{
			}
		}
	}
}
