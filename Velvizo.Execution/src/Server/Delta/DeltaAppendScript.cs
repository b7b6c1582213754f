/*
 * Records script code to add to a virtual document's Scripts collection. Apply appends Code to
 * that collection and never reads Target, so no element lookup happens and a missing element
 * causes no error.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaAppendScript : IDelta
	{
		private IDeltaTarget target;
		private string code;

		public IDeltaTarget Target { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.target; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.target = value; } }

		public DeltaType DeltaType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaType.AppendScript; } }

		public string Code { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.code; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.code = value; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Apply(VirtualDocument document)
		{
			// Each application appends again, so applying the same delta twice leaves two entries
			// of the code.
			document.Scripts.Add(Code);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IDelta GetClientVersion()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SendAfterLoad()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeltaAppendScript()
		{
		}
	}
}
