/*
 * Updates an existing domain's object record and field definition in one transaction, then
 * recompiles the domain. Execute validates the object info first and the definition second. On
 * failure it stores the message in the response and rolls back; otherwise it runs ExecuteValidated
 * and commits. Callers fill Request before calling Execute.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Domains;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Domains
{
	/// <summary>
	/// Command that modifies an existing domain.
	/// </summary>
	public sealed class ModifyDomain : ICommand
	{
		private readonly Service _service;
		private readonly RequestInfo m_Request;
		private readonly ResponseInfo m_Response;

		public RequestInfo Request => m_Request;
		public ResponseInfo Response => m_Response;

		internal ModifyDomain(Service service)
		{
			m_Request = new RequestInfo();
			m_Response = new ResponseInfo();
			_service = service;
		}

		public void Execute()
		{
			using (IConnection db = _service.OpenSolution())
			using (ITransaction tx = db.BeginTransaction())
			{
				if (ValidateRequest(db, out string errorMessage))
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
			// Because && short-circuits, the definition is validated only when the object info
			// passes, so errorMessage comes from the first check that fails.
			return Request.ObjectInfo.Validate(db, out errorMessage)
				&& Request.Definition.Validate(out errorMessage);
		}

		private void ExecuteValidated(ITransaction tx)
		{
			// The object update is saved first. The definition id is then looked up in the Domain
			// table and used to save the definition, and the domain is compiled last inside the
			// same transaction, so a commit covers all three steps.
			Request.ObjectInfo.SaveUpdate(tx);
			long domainFieldDefinitionId = GetDomainFieldDefinitionId(tx);
			Request.Definition.SaveUpdate(tx, domainFieldDefinitionId);
			CompilerBridge.CompileSingleObject(tx, Request.ObjectInfo.Id);
		}

		/// <summary>
		/// Returns the field definition Id for an existing domain.
		/// </summary>
		private long GetDomainFieldDefinitionId(ITransaction tx)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Domain);
			// Select definitionId
			// From   Domains
			// Where  Objectid = @Request.ObjectInfo.Id
			long retVal = 0;
			// tx.Parent is used so the lookup goes through the transaction's own connection.
			using (ICursor cursor = tx.Parent.CreateCursor(tableId, 0, 1))
			{
				cursor.Specs.AddField(2);
				cursor.Specs.AddEqualCondition(1, Request.ObjectInfo.Id);
				cursor.Open();
				cursor.Next();
				cursor.Read(1, out retVal);
				return retVal;
			}
		}

		public IResponse GetResponse()
		{
			return Response;
		}

		public class RequestInfo
		{
			public UpdateObjectRequest ObjectInfo { get; private set; }
			public FieldDefinitionRecord Definition { get; private set; }

			/// <summary>
			/// Both parts are created here and have private setters, so callers fill in their
			/// properties rather than replacing them.
			/// </summary>
			public RequestInfo()
			{
				ObjectInfo = new UpdateObjectRequest();
				Definition = new FieldDefinitionRecord();
			}
		}

		public class ResponseInfo : IResponse
		{
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}
	}
}
