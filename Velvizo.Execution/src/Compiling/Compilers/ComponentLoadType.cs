/*
 * Enumerates five component load modes, each pinned to an explicit value from 0 to 4, so
 * reordering the members does not change their numbers.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
	internal enum ComponentLoadType
	{
		Load = 0,
		Append = 1,
		Insert = 2,
		Grid = 3,
		Replace = 4
	}
}
