/*
 * Updates a stored style inside one transaction. The request's object data must validate and the
 * style row must exist; then the object update, the rebuilt style and a compile record for the
 * style's id are written and committed. If a check fails, the transaction is rolled back and the
 * message from the first failing check is placed in Response.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Css;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Styles;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Styles
{
	public sealed class ModifyStyle : ICommand
	{
	#region Nested Records

		public class RequestInfo
		{
			private readonly UpdateObjectRequest _objectInfo;
			private readonly List<CssSelector> _selectors;
			private bool _importing;

			public UpdateObjectRequest ObjectInfo { get { return _objectInfo; } }

			public List<CssSelector> Selectors { get { return _selectors; } }

			public bool Importing { get { return _importing; } set { _importing = value; } }

			public RequestInfo()
			{
				_objectInfo = new UpdateObjectRequest();
				_selectors = new List<CssSelector>();
			}
		}

		public class ResponseInfo : IResponse
		{
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}

	#endregion

	#region Fields

		private readonly Service _service;
		private readonly RequestInfo _request;
		private readonly ResponseInfo _response;

	#endregion

	#region Properties

		public RequestInfo Request { get { return _request; } }

		public ResponseInfo Response { get { return _response; } }

	#endregion

	#region Methods

		public IResponse GetResponse()
		{
			return Response;
		}

		internal ModifyStyle(Service service)
		{
			_request = new RequestInfo();
			_response = new ResponseInfo();
			_service = service;
		}

	#region Execute()

		public void Execute()
		{
			using (var c = _service.OpenSolution())
			{
				using (var tx = c.BeginTransaction())
				{
					if (ValidateRequest(c, out string errorMessage))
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
		}

		/// <summary>
		/// The &amp;&amp; short-circuits, so StyleExists runs only when the object data is valid,
		/// and errorMessage holds the message from whichever check failed first.
		/// </summary>
		private bool ValidateRequest(IConnection db, out string errorMessage)
		{
			return Request.ObjectInfo.Validate(db, out errorMessage) && StyleExists(db, Request.ObjectInfo.Id, out errorMessage);
		}

		/// <summary>
		/// Opens a cursor on the style table filtered to rows whose field equals styleId; any
		/// returned row counts as existing. On success errorMessage is an empty string, not null.
		/// </summary>
		public static bool StyleExists(IConnection db, long styleId, out string errorMessage)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Style);

			using (var c = db.CreateCursor(tableId, 0, 1))
			{
				c.Specs.AddField(1);
				c.Specs.AddEqualCondition(1, styleId);
				c.Open();
				if (c.Next())
				{
					errorMessage = "";
					return true;
				}
				else
				{
					errorMessage = "Style does not exists.";
					return false;
				}
			}
		}

		/// <summary>
		/// The style is rebuilt entirely from the request: its id and name come from ObjectInfo,
		/// and its selectors are exactly those in Request.Selectors.
		/// </summary>
		private CssStyle BuildStyle()
		{
			CssStyle style = new CssStyle(Request.ObjectInfo.Id) { Name = Request.ObjectInfo.Name };
			foreach (CssSelector selector in Request.Selectors)
			{
				style.Selectors.Add(selector);
			}
			return style;
		}

		/// <summary>
		/// All three writes share tx, and Execute commits only after they return, so they become
		/// visible together.
		/// </summary>
		private void ExecuteValidated(ITransaction tx)
		{
			StyleWriter writer = new StyleWriter(BuildStyle());

			Request.ObjectInfo.SaveUpdate(tx);
			writer.SaveToSolution(tx);

			GenerateCompileRecord(tx);
		}

		/// <summary>
		/// The bridge is stamped with the connection's current time and given only this style's id
		/// before it compiles within the same transaction.
		/// </summary>
		private void GenerateCompileRecord(ITransaction tx)
		{
			CompilerBridge bridge = new CompilerBridge(tx.Parent.GetCurrentTimeStamp());
			bridge.AddObject(Request.ObjectInfo.Id);
			bridge.Compile(tx);
		}

	#endregion

	#endregion
	}
}
