/*
 * Validates an object update request against the solution database and, unless only verification
 * is asked for, saves it, all inside one transaction. Execute either commits with Success true, or
 * rolls back with Success false and the validation message in UserErrorMessage. Callers fill
 * Request.ObjectInfo and VerifyOnly before calling Execute.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Commands.Solution
{
	public sealed class ModifyObject : ICommand
	{
		readonly Service _service;
		readonly RequestInfo _request;
		readonly ResponseInfo _response;

		internal ModifyObject( Service service )
		{
			_request = new RequestInfo();
			_response = new ResponseInfo();
			_service = service;
		}


		public RequestInfo Request { get { return _request; } }
		public ResponseInfo Response { get { return _response; } }


		public void Execute()
		{
			using( IConnection c = _service.OpenSolution( ) )
			{
				using( ITransaction tx = c.BeginTransaction( ) )
				{
					string errorMessage;
					if( ValidateRequest( c, out errorMessage ) )
					{
						// If this throws, neither Commit nor Rollback runs here and Success stays
						// false; the using block only disposes the transaction.
						ExecuteValidated( tx );
						Response.Success = true;
						tx.Commit( );
					}
					else
					{
						Response.Success = false;
						Response.UserErrorMessage = errorMessage;
						tx.Rollback();
					}
				}
			}
		}


		bool ValidateRequest( IConnection db, out string errorMessage )
		{
			return Request.ObjectInfo.Validate(db, out errorMessage);
		}


		void ExecuteValidated( ITransaction tx )
		{
			// With VerifyOnly true, a valid request still reports Success and commits, but this
			// method writes nothing.
			if( !Request.VerifyOnly )
			{
				Request.ObjectInfo.SaveUpdate( tx );
			}
		}


		public IResponse GetResponse()
		{
			return Response;
		}


		public class RequestInfo
		{
			public UpdateObjectRequest ObjectInfo { get; private set; }
			public bool VerifyOnly { get; set; }

			public RequestInfo()
			{
				// ObjectInfo is created once here and has a private setter, so callers fill in
				// this instance rather than replacing it.
				ObjectInfo = new UpdateObjectRequest();
			}
		}


		public class ResponseInfo : IResponse
		{
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}
	}
}
