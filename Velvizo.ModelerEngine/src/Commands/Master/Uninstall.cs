using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Node;

namespace Velvizo.ModelerEngine.Commands.Master
{
	/// <summary>
	/// Post: Master database removed.
	/// </summary>
	public sealed class Uninstall : ICommand
	{
		private ModelerEngine.Transport.SetupInfo _setup;
		public ResponseInfo Response { get; } = new ResponseInfo();
		private readonly IPlatformNode _node;

		public Uninstall(IPlatformNode node)
		{
			_node = node;
		}

		public void Execute()
		{
			// Settings being absent means nothing to remove; the command reports failure and
			// changes nothing.
			if (IsInstalled())
			{
				// Drops the database before clearing settings, because the drop needs the server
				// and credentials read from them.
				DropMasterDb();
				BlankSettings();

				Response.Success = true;
			}
			else
			{
				Response.Success = false;
				Response.UserErrorMessage = Language.Table[17546];
			}
		}

		private bool IsInstalled()
		{
			// Caches the settings for DropMasterDb, which must run only after this returned true.
			_setup = ModelerEngine.Transport.Settings.GetInfo();
			return _setup != null;
		}

		private void DropMasterDb()
		{
			var adapter = DatabaseManager.CreateAdapter(_node, _setup.MasterDbType);
			adapter.SetConnectionData(_setup.ServerName, _setup.MasterDbCredentials.Authenticated, _setup.MasterDbCredentials.User, _setup.MasterDbCredentials.Password);
			adapter.DropDatabase(_setup.MasterDbName);
		}

		private void BlankSettings()
		{
			ModelerEngine.Transport.Settings.Clear();
		}

		public IResponse GetResponse()
		{
			return Response;
		}

		public sealed class ResponseInfo : IResponse
		{
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}
	}
}
