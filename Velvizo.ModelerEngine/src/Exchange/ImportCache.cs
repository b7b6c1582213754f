/*
 * Records each imported object's id, type and error flag under its package and object name, so
 * later objects can resolve references to ones already imported. Keys join the package name and
 * object name with a hyphen.
 */
using System.Collections.Generic;

using ObjectType = Velvizo.Execution.Server.Front.UserObjectType;

namespace Velvizo.ModelerEngine.Exchange
{
	sealed class
	ImportCache
	{
		public sealed class
		Entry
		{
			public long
			Id
			{
				get;
				set;
			}

			public ObjectType
			ObjectType
			{
				get;
				set;
			}

			public bool
			HasError
			{
				get;
				set;
			}
		}

		public
		ImportCache ()
		{
			_map = new Dictionary<string, Entry> ();
		}

		public void
		Register ( string packageName, string objectName, long id, ObjectType type,
			bool error )
		{
			var key = CombineNames ( packageName, objectName );
			var contains = _map.ContainsKey ( key );
			// The first registration for a name pair wins; later calls with the same names leave
			// the entry unchanged.
			if ( !contains )
			{
				var entry = new Entry { Id = id, ObjectType = type, HasError = error };
				_map.Add ( key, entry );
			}
		}

		public bool
		TryGetId ( string packageName, string objectName, out Entry entry )
		{
			var key = CombineNames ( packageName, objectName );
			return _map.TryGetValue ( key, out entry );
		}

		/// <summary>
		/// Gives the id only when the entry exists, has the requested type and has no error;
		/// otherwise id is 0 and the result is false.
		/// </summary>
		public bool
		TryGetId ( string packageName, string objectName, ObjectType type, out long id )
		{
			Entry entry;
			if ( TryGetId ( packageName, objectName, out entry )
				&& entry.ObjectType == type
				&& entry.HasError == false )
			{
				id = entry.Id;
				return true;
			}
			else
			{
				id = 0;
				return false;
			}
		}

		string
		CombineNames ( string packageName, string objectName )
		{
			// For example, package "Ui" and object "Main" give the key "Ui-Main".
			return packageName + "-" + objectName;
		}

		readonly Dictionary<string, Entry> _map;
	}
}
