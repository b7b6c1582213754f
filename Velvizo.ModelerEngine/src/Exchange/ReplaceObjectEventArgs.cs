/*
 * Event data carrying an object id and a string key.
 */
using System;

namespace Velvizo.ModelerEngine.Exchange
{
	public sealed class
	ReplaceObjectEventArgs : EventArgs
	{
		public long
		ObjectId
		{
			get;
			set;
		}

		public string
		Key
		{
			get;
			set;
		}
	}
}
