/*
 * Packs a CSS style into a compiled style with its id, name, full and component CSS text, and an
 * ETag.
 */
using Velvizo.Execution.Compiling.Deployment;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using System;
using s = Velvizo.Execution.Server.Css.CssStyle;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Compila los estilos CSS.
	/// </summary>
	public sealed class StyleCompiler
	{
		private readonly s _style;

		/// <summary>
		/// Constructor del compilador.
		/// </summary>
		public StyleCompiler(s style)
		{
			_style = style;
		}

		/// <summary>
		/// Compila el estilo.
		/// </summary>
		public CompiledStyle Compile(DateTime timestamp)
		{
			var compiled = new CompiledStyle();

			compiled.Id = _style.Id;
			compiled.Name = _style.Name;
			compiled.CssCode = _style.ToCSS();
			compiled.CssCodeComponent = _style.ToComponentCSS();
			// The ETag is the timestamp's tick count as text, so styles compiled with the same
			// timestamp share one ETag.
			compiled.ETag = timestamp.Ticks.ToString(Constants.Culture);

			return compiled;
		}
	}
}
