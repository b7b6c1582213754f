/*
 * Writes a new name for one package in a single transaction, after checking the change against the
 * package's stored name. Execute validates through the connection. It then either updates the
 * package row and commits with Success set, or records the validation message and rolls back. Only
 * the name and a timestamp are written; nothing is recompiled here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;


namespace Velvizo.ModelerEngine.Commands.Solution
{
	// changes the package name
	public sealed class RenamePackage : ICommand
	{
		private readonly Service _service;

		private readonly RenamePackage.RequestInfo _requestInfo;

		private readonly RenamePackage.ResponseInfo _responseInfo;

		public RenamePackage.RequestInfo Request
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _requestInfo;
			}
		}

		public RenamePackage.ResponseInfo Response
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _responseInfo;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IResponse GetResponse()
		{
			return Response;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal RenamePackage(Service service)
		{
			_requestInfo = new RenamePackage.RequestInfo();
			_responseInfo = new RenamePackage.ResponseInfo();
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
						// A throw during the update skips Commit and leaves Success false.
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
			PackageRecord record = PackageRecord.ReadFromSolution(db, Request.PackageId);
			// The stored name is passed alongside the requested one so IsValidNameChange can judge
			// the change itself. On failure, that call also supplies the error message.
			return ModifyPackage.IsValidNameChange(db, record.Name, Request.Name, out errorMessage);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ExecuteValidated(ITransaction tx)
		{
			// The timestamp comes from the connection behind the transaction, not from the local
			// clock.
			DateTime now = tx.Parent.GetCurrentTimeStamp();
			// Column 1 carries the package id, column 2 the new name and column 4 the timestamp.
			Dictionary<int, Velvizo.Extensibility.Operation.Cell> row = new Dictionary<int, Velvizo.Extensibility.Operation.Cell>
			{
				{1, Request.PackageId},
				{2, Request.Name},
				{4, now}
			};
			// The package table is addressed by a fixed id here, whereas RenameObject looks its
			// table up through SolutionDbBuilder.GetTableId.
			long tableId = 1001L;
			tx.GetTable(tableId).Editor.Update(row);
		}

		public class RequestInfo
		{
			private Int64 packageId;
			public Int64 PackageId
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return packageId;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					packageId = value;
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

		/// <summary>
		/// UserErrorMessage is set only on the validation-failure path; after a successful rename
		/// it stays null.
		/// </summary>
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
