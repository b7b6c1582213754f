/*
 * Chooses whether to flush all deltas or only load deltas.
 */
namespace Velvizo.Execution.Server.Delta
{
	public enum DeltaFlushType
	{
		All,
		LoadOnly
	}
}
