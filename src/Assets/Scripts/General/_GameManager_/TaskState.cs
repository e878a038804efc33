/*
 * Task progress states from Waiting through Anticipated to Triggered.
 */
namespace Common
{
	public enum TaskState
	{
		Waiting = 0,
		Anticipated = 1,
		Triggered = 2,
	}
}
