/*
 * Chooses whether encryption is scoped to the user or to the machine.
 */
namespace Velvizo.Execution.Persistence
{
	public enum CryptScope
	{
		User,
		Machine
	}
}
