/*
 * Holder of a list of CSS selectors.
 */
using System.Collections.Generic;

namespace Velvizo.Execution.Server.Css
{
	public interface ISelectorContainer
	{
		List<CssSelector> Selectors { get; }
	}
}
