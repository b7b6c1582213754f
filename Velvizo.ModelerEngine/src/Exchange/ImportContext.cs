/*
 * Bundles the target solution connection, the command service and the import cache, so each
 * consolidate method receives them as one argument; all three are fixed at construction.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;

namespace Velvizo.ModelerEngine.Exchange
{
	sealed class
	ImportContext
	{
		public
		ImportContext ( IConnection db, Service service, ImportCache cache )
		{
			_db = db;
			_service = service;
			_cache = cache;
		}

		public IConnection
		Db
		{
			get { return _db; }
		}

		public Service
		Service
		{
			get { return _service; }
		}

		public
		ImportCache Cache
		{
			get { return _cache; }
		}

		readonly IConnection _db;
		readonly Service _service;
		readonly ImportCache _cache;
	}
}
