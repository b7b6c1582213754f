using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Images;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Images
{
	/// <summary>
	/// Adds an image to a library under a name unique within it and the next free number.
	/// </summary>
	public sealed class ImportImage : ICommand
	{
		private readonly Service _service;
		public RequestInfo Request { get; } = new RequestInfo();
		public ResponseInfo Response { get; } = new ResponseInfo();

		public IResponse GetResponse()
		{
			return Response;
		}

		internal ImportImage(Service service)
		{
			_service = service;
		}

		public void Execute()
		{
			using (var db = _service.OpenSolution())
			using (var tx = db.BeginTransaction())
			{
				if (ValidateRequest(tx, out var errorMessage))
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

		private bool ValidateRequest(ITransaction tx, out string errorMessage)
		{
			if (!Identifiers.Validate(Request.Name, out errorMessage))
				return false;

			// The library check runs before the name check, so an unknown library reports that
			// error rather than a name clash.
			if (!ValidImageLibId(tx))
			{
				errorMessage = Language.Table[17590];
				return false;
			}

			if (!NameAvailable(tx))
			{
				errorMessage = Language.Table[17640];
				return false;
			}

			errorMessage = "";
			return true;
		}

		private bool ValidImageLibId(ITransaction tx)
		{
			var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ImageLib);
			using (var cursor = tx.Parent.CreateCursor(tableId, 0, 1))
			{
				cursor.Specs.AddField(1);
				cursor.Specs.AddEqualCondition(1, Request.ImageLibId);

				cursor.Open();

				return cursor.Next();
			}
		}

		/// <summary>
		/// Name is unique per library only: the same name may exist in another library.
		/// </summary>
		private bool NameAvailable(ITransaction tx)
		{
			var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ImageItem);
			using (var cursor = tx.Parent.CreateCursor(tableId, 1, 1))
			{
				cursor.Specs.AddField(2);
				cursor.Specs.AddEqualCondition(1, Request.ImageLibId);
				cursor.Specs.AddEqualCondition(3, Request.Name);

				cursor.Open();

				return !cursor.Next();
			}
		}

		private void ExecuteValidated(ITransaction tx)
		{
			// Numbers follow the current maximum, not a count, so gaps from removed images are
			// never reused; an empty library starts at 1. With numbers 1, 2 and 5 the new image
			// gets 6.
			var nbr = GetMaxNbr(tx) + 1;

			var row = new ImageItemRecord
			{
				Type = Request.Type,
				Name = Request.Name,
				ImageNbr = nbr,
				Data = Request.Data
			};

			row.SaveInsert(tx, Request.ImageLibId);

			Response.ImageNbr = nbr;

			// Recompiles the library after the insert so the compiled output includes the new
			// image.
			ModifyImageLib.Compile(tx, Request.ImageLibId);
		}

		private int GetMaxNbr(ITransaction tx)
		{
			var nbr = 0;

			var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ImageItem);

			// Reads every item of the library; cost grows with library size.
			using (var cursor = tx.Parent.CreateCursor(tableId, 0, 0))
			{
				cursor.Specs.AddField(2);
				cursor.Specs.AddEqualCondition(1, Request.ImageLibId);
				cursor.Open();

				while (cursor.Next())
				{
					// Field 2 is the only selected field, so it is read at position 1.
					cursor.Read(1, out int currentNbr);

					if (currentNbr > nbr)
					{
						nbr = currentNbr;
					}
				}
			}

			return nbr;
		}

		public class RequestInfo
		{
			public long ImageLibId { get; set; }
			public CompiledImageType Type { get; set; }
			public string Name { get; set; }
			public byte[] Data { get; set; }
		}

		public class ResponseInfo : IResponse
		{
			public int ImageNbr { get; set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}
	}
}
