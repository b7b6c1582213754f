/*
 * Stores a CssStyle in the solution database inside the caller's transaction. It serializes and
 * then compresses the style, the reverse of StyleReader's decompress-then-deserialize, and updates
 * the style row with the result.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Server.Css;
using Velvizo.ModelerEngine.Transport;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;

namespace Velvizo.ModelerEngine.Styles
{
	public sealed class StyleWriter
	{
		private readonly CssStyle _style;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public StyleWriter(CssStyle style)
		{
			_style = style;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SaveToSolution(ITransaction tx)
		{
			// Selector ids are generated first so that they are included in the serialized
			// content.
			_style.GenerateSelectorIds();
			var content = BuildContent();
			SaveStyleRecord(tx, content);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		byte[] BuildContent()
		{
			var serialized = ObjectSerializer.Serialize(_style);
			return Compression.Compress(serialized);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void SaveStyleRecord(ITransaction tx, byte[] content)
		{
			var styleTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Style);
			// Field 1 carries the style id, and field 2 receives the compressed bytes.
			tx.GetTable(styleTable).Editor.Update(new Dictionary<int, Cell>
			{
				{ 1, _style.Id },
				{ 2, content }
			});
		}
	}
}
