/*
 * Records a class name to add to one element of a virtual document. Apply locates the element
 * through Target, which throws ElementNotFoundException via DeltaCommon when the target cannot be
 * resolved, and then passes ClassName to the element's AddClass.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaAddClass : IDelta
	{
		private IDeltaTarget target;
		private string _class;

		public IDeltaTarget Target { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.target; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.target = value; } }

		public string ClassName { [MethodImpl(MethodImplOptions.NoInlining)] get { return this._class; } [MethodImpl(MethodImplOptions.NoInlining)] set { this._class = value; } }

		public DeltaType DeltaType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaType.AddClass; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Apply(VirtualDocument document)
		{
			// Target must be set before Apply, and any handling of a class that is already present
			// is left to AddClass.
			Target.Locate(document).AddClass(ClassName);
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
		public DeltaAddClass()
		{
		}
	}
}
