/*
 * Serializable record that links a form to a style at a given position. It stores the style and
 * its package both by id and by name. It holds data only, with no checks on the values.
 */
#region Using directives

using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

#endregion

namespace Velvizo.ModelerEngine.Forms
{
	/// <summary>
	/// Both attributes are present, so the type works with field-based serializers as well as
	/// DataContractSerializer. Only the six DataMember properties are part of the data contract.
	/// </summary>
	[Serializable]
	[DataContract]
	public sealed class FormStyleRecord
	{
		long formId;
		int position;
		long styleId;
		string styleName;
		long stylePackageId;
		string stylePackageName;

		[DataMember]
		public long FormId 
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.formId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.formId = value; }
		}

		[DataMember]
		public int Position
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.position; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.position = value; }
		}

		[DataMember]
		public long StyleId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.styleId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.styleId = value; }
		}

		[DataMember]
		public string StyleName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.styleName; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.styleName = value; }
		}

		[DataMember]
		public long StylePackageId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.stylePackageId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.stylePackageId = value; }
		}

		[DataMember]
		public string StylePackageName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.stylePackageName; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.stylePackageName = value; }
		}

	}
}
