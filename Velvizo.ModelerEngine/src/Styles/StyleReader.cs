/*
 * Loads one CSS style from the solution database. It fetches the style row by id together with the
 * linked binary content. It then decompresses and deserializes that content into a CssStyle, the
 * reverse of what StyleWriter stores.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Server.Css;
using Velvizo.ModelerEngine.Transport;
using System.Runtime.CompilerServices;
using Velvizo.ModelerEngine.Common;

namespace Velvizo.ModelerEngine.Styles
{
	public sealed class StyleReader
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CssStyle ReadFromSolution(IConnection db, long styleId)
		{
			var styleTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Style);
			byte[] data = null;
			string name = null;

			using(var cursor = db.CreateCursor(styleTable, 0, 0))
			{
				cursor.Specs.AddEqualCondition(1, styleId);
				cursor.Specs.AddField(2);
				// Joins the BinaryObject view through foreign-key field 1, bringing its field 5,
				// the stored content, into the same row.
				cursor.Specs.BaseView.AddForeignKey(nameof(SolutionDbBuilder.ViewsEnum.BinaryObject), 1).Fields.Add(5);
				cursor.Open();
				// A row must be found before Read, and the message names the missing style id.
				CommonTools.CursorNextRequired(cursor, "No Style found with ID '{0}'.", styleId);
				cursor.Read(1, out data);
				cursor.Read(2, out name);
				return BuildStyle(styleId, name, data);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		CssStyle BuildStyle(long id, string name, byte[] data)
		{
			if(data == null || data.Length == 0)
				return new CssStyle(id) { Name = name }; // Empty/new style.

			var decompressed = Compression.Decompress(data);
			var style = ObjectSerializer.Deserialize<CssStyle>(decompressed);
			// Id and Name come from the record and overwrite whatever the deserialized content
			// held.
			style.Id = id;
			style.Name = name;
			return style;
		}
	}
}
