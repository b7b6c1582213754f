using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Images;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Images
{
	/// <summary>
	/// Creates an object record and its image library row, then compiles the new object, all in one
	/// transaction.
	/// </summary>
	public sealed class CreateImageLib : ICommand
	{
		private readonly Service _service;
		public RequestInfo Request { get; } = new RequestInfo();
		public ResponseInfo Response { get; } = new ResponseInfo();

		public IResponse GetResponse()
		{
			return Response;
		}

		internal CreateImageLib(Service service)
		{
			_service = service;
		}

		public void Execute()
		{
			using (var db = _service.OpenSolution())
			using (var tx = db.BeginTransaction())
			{
				// Validation uses the connection rather than the transaction, so it does not see
				// changes this transaction has made.
				if (ValidateRequest(db, out var errorMessage))
				{
					ExecuteValidated(tx);

					Response.Success = true;
					tx.Commit();
				}
				else
				{
					Response.Success = false;
					Response.UserErrorMessage = errorMessage;
					tx.Rollback();
				}
			}
		}

		private bool ValidateRequest(IConnection db, out string errorMessage)
		{
			if (!Request.ObjectInfo.Validate(db, out errorMessage))
				return false;

			errorMessage = "";
			return true;
		}

		/// <summary>
		/// The object row must exist first; its id becomes the library row's key and the response's
		/// ImageLibId.
		/// </summary>
		private void ExecuteValidated(ITransaction tx)
		{
			var objectId = CreateObjectRecord(tx);
			CreateImageLibRecord(tx, objectId);
			// Compiles inside the transaction, so a compile error propagates before Commit and
			// nothing is kept.
			CompilerBridge.CompileSingleNewObject(tx, objectId);

			Response.ImageLibId = objectId;
		}

		private long CreateObjectRecord(ITransaction tx)
		{
			return Request.ObjectInfo.SaveAsNewRecord(tx, UserObjectType.ImageLib);
		}

		private void CreateImageLibRecord(ITransaction tx, long objectId)
		{
			// The generated row id is discarded; callers identify the library by the object id.
			long id = default;
			var cells = new Dictionary<int, Cell>()
			{
				[1] = objectId
			};

			var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ImageLib);
			var table = tx.GetTable(tableId);
			table.Editor.Insert(cells, out id);
		}

		public class RequestInfo
		{
			public CreateObjectRequest ObjectInfo { get; private set; } = new CreateObjectRequest();
		}

		public class ResponseInfo : IResponse
		{
			public long ImageLibId { get; set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}
	}
}
