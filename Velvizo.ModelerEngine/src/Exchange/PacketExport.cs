/*
 * Top-level serializable container for an export, holding package exports in a dictionary keyed by
 * string; the constructor leaves it empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Exchange
{
	[Serializable]
	[DataContract]
	sealed class
	PacketExport
	{
		public
		PacketExport ()
		{
			Packages = new Dictionary<string, PackageExport> ();
		}

		[DataMember]
		public Dictionary<string, PackageExport>
		Packages
		{
			get;
			private set;
		}
	}
}
