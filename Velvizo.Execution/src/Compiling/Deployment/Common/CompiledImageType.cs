/*
 * Lists the formats a compiled image may have; None comes first, so it is the default zero value.
 */
namespace Velvizo.Execution.Compiling.Deployment.Common
{
	public enum CompiledImageType
	{
		None,
		Jpeg,
		Png,
		Gif,
		Bmp,
		Ico,
		Svg
	}
}
