/*
 * Discovers local PostgreSQL servers by walking the installation subkeys in the node's registry.
 * For each one it opens the base directory's data\postgresql.conf and turns its port setting into
 * a server name such as "localhost" or "localhost:5433". Find does nothing on nodes without a
 * registry. Results accumulate in Entries, which Find returns and never clears, so a second Find
 * on the same instance lists each server again.
 */
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Velvizo.CommonUI;

namespace Velvizo.Adapters.PostgreSql
{
	// Locates all Postgres instances installed

	internal sealed class InstanceFinder
	{
        /// <summary>
        /// A server on this port is listed as bare "localhost" with no port suffix.
        /// </summary>
        public const int DefaultPort = 5432;

        private readonly List<string> m = new List<string>();
        internal List<string> Entries { get { return m; } }
		private readonly ICommonNode _node;

        public InstanceFinder(ICommonNode node)
        {
            _node = node;
        }

		public List<string> Find()
		{
			if (_node.HasRegistry)
			{
				LoadFromRegistry();
			}

			return Entries;
		}

		private void LoadFromRegistry()
		{
			foreach(string name in _node.GetRegistrySubKeys(
				@"SOFTWARE\PostgreSQL\Installations"))
			{
				string id = @"SOFTWARE\PostgreSQL\Installations\" + name;

				string folder = _node.GetRegistryValue(
					id, "Base Directory") as string;

				// Installations with no base directory value, or a non-string one (the as cast
				// gives null), are skipped.
				if (!string.IsNullOrEmpty(folder))
				{
					ProcessFolder(folder);
				}

			}
		}

		private void ProcessFolder(string folder)
		{
			string file = Path.Combine(folder, "data\\postgresql.conf");

			if (File.Exists(file))
			{
				string[] lines = TryReadFile(file);
				ProcessLines(lines);
			}
		}

		/// <summary>
		/// Any read failure yields an empty array, so an unreadable file adds no entry instead of
		/// aborting the search.
		/// </summary>
		internal static string[] TryReadFile(string path)
		{
			try
			{
				return File.ReadAllLines(path);
			}
			catch
			{
				return new string[0];
			}
		}

        internal void ProcessLines(string[] lines)
        {
            // port = xxxx

            foreach (string line in lines)
            {
                // Lines are trimmed and lowercased, so "Port=5433" matches, while "#port = 1"
                // fails the prefix test and "port_x = 1" fails the exact-key test below.
                string chunk = line.Trim().ToLower();

                if (chunk.StartsWith("port"))
                {
                    string[] pieces = chunk.Split(new char[] { '=' });

                    if (pieces.Length >= 2 && pieces[0].Trim() == "port")
                    {
                        int port;

                        if (TryReadPort(pieces[1], out port))
                        {
                            // The return means only the first parsable port line in a file
                            // produces an entry.
                            AddEntry(port);
                            return;
                        }
                    }
                }
            }
        }

        private static bool TryReadPort(string piece, out int port)
        {
            // A trailing comment is cut first: " 5433   # note" becomes "5433" and parses to 5433,
            // while non-numeric text fails and the line is ignored.
            int index = piece.IndexOf('#');

            if (index > -1)
            {
                piece = piece.Substring(0, index);
            }

            piece = piece.Replace('\t', ' ').Trim();

            return int.TryParse(piece, NumberStyles.Any,
                CultureInfo.InvariantCulture, out port);
        }

        private void AddEntry(int port)
        {
            string name = "localhost";

            if (port != DefaultPort)
            {
                name += ":" + port.ToString(CultureInfo.InvariantCulture);
            }

            Entries.Add(name);
        }
	}
}
