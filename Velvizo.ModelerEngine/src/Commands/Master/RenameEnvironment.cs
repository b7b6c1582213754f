using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Node;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Master
{
	/// <summary>
	/// Renames an environment and its database; success or an error message comes back in Response.
	/// </summary>
	public sealed class RenameEnvironment : ICommand
	{
		private readonly Service _service;
		public RequestInfo Request { get; } = new RequestInfo();
		public ResponseInfo Response { get; } = new ResponseInfo();
		
		public IResponse GetResponse()
		{
			return Response;
		}

		internal RenameEnvironment(Service service)
		{
			_service = service;
		}

		public void Execute()
		{
			using (var db = _service.OpenMaster())
			using (var tx = db.BeginTransaction())
			{
				// Validation reads inside the same transaction, so a failed check rolls back with
				// nothing changed.
				if (ValidateRequest(tx, out var record, out var adapter, out var errorMessage))
				{
					ExecuteValidated(tx, record, adapter);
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

		/// <summary>
		/// Record stays null when the name is rejected, so callers must not use it unless this
		/// returns true.
		/// </summary>
		private bool ValidateRequest(ITransaction tx, out ModelerEngine.Transport.EnvironmentRecord record, out IAdapter adapter, out string errorMessage)
		{
			adapter = null;

			if (!Identifiers.Validate(Request.Name, out errorMessage))
			{
				record = null;
				return false;
			}

			record = ModelerEngine.Transport.EnvironmentRecord.ReadFromMaster(tx.Parent, Request.EnvironmentId);
			adapter = GetAdapter(record);

			// Keeping the current name skips both duplicate checks, so a rename to the same name
			// always passes.
			if ((Request.Name != record.Name) && CreateEnvironment.DuplicateName(tx, Request.Name))
			{
				errorMessage = Language.Table[17298];
				return false;
			}

			// Refuses a name the server already uses for a database, so the database rename cannot
			// collide.
			if ((Request.Name != record.Name) && adapter.CheckDatabase(Request.Name))
			{
				errorMessage = Language.Table[17414];
				return false;
			}

			errorMessage = "";
			return true;
		}

		private IAdapter GetAdapter(ModelerEngine.Transport.EnvironmentRecord record)
		{
			return DatabaseManager.CreateAdapter(_service.Node, record.AdapterType, record.Server, record.Integrated, record.User, record.Password);
		}

		/// <summary>
		/// The database is renamed before the master record; the rename is not part of the
		/// transaction, so a later failure leaves it renamed.
		/// </summary>
		private void ExecuteValidated(ITransaction tx, ModelerEngine.Transport.EnvironmentRecord record, IAdapter adapter)
		{
			RenameDatabaseIfNeeded(record, adapter);
			UpdateRecord(tx);
		}

		private void RenameDatabaseIfNeeded(ModelerEngine.Transport.EnvironmentRecord record, IAdapter adapter)
		{
			if (record.Name != Request.Name)
				RenameDatabase(record, adapter);
		}

		private void RenameDatabase(ModelerEngine.Transport.EnvironmentRecord record, IAdapter adapter)
		{
			adapter.RenameDatabase(record.Name, Request.Name);
		}

		private void UpdateRecord(ITransaction tx)
		{
			// Only cells 1 and 2 are written, keyed by environment id; other columns keep their
			// values.
			var cells = new Dictionary<int, Cell>
			{
				[1] = Request.EnvironmentId,
				[2] = Request.Name
			};

			var tableId = ModelerEngine.Transport.MasterDbBuilder.GetTableId(ModelerEngine.Transport.MasterDbBuilder.TablesEnum.Environment);
			var table = tx.GetTable(tableId);

			table.Editor.Update(cells);
		}

		public class RequestInfo
		{
			public long EnvironmentId { get; set; }
			public string Name { get; set; }
		}

		public class ResponseInfo : IResponse
		{
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}
	}
}
