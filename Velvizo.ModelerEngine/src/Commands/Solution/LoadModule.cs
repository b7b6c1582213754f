/*
 * Reads one module's stored code from the solution database by id, decompresses it and returns it
 * as text in the response.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Solution
{
	public sealed class LoadModule
		: ICommand
	{
		internal LoadModule(Service service)
		{
			_service = service;

			Request = new RequestInfo();
			Response = new ResponseInfo();
		}

		public RequestInfo Request { get; }

		public ResponseInfo Response { get; }

		public IResponse GetResponse() => Response;

		public void Execute() => LoadCode();

		void LoadCode()
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Module);

			byte[] binaryCode = null;

			using (IConnection db = _service.OpenSolution())
			using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
			{
				cursor.Specs.AddField(2);
				cursor.Specs.AddEqualCondition(1, Request.ModuleId);
				cursor.Open();

				// A module row is required; the missing-module message constant and the id are
				// passed for the case where none matches.
				CommonTools.CursorNextRequired(cursor, Constants.CannotLocateModuleElement, Request.ModuleId);

				// Index 1 is the single field added, field 2 of the module table, holding
				// compressed bytes.
				cursor.Read(1, out binaryCode);

				Response.Success = true;
				Response.Code = Compression.Decompress(binaryCode);
			}
		}

		readonly Service _service;

		public class RequestInfo
		{
			public long ModuleId { get; set; }
		}

		public class ResponseInfo : IResponse
		{
			public string Code { get; set; }

			public bool Success { get; set; }

			public string UserErrorMessage { get; set; }
		}
	}
}
