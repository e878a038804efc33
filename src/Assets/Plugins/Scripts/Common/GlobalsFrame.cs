/*
 * Gives Globals the length of one frame: the simulation's fixed step.
 */
namespace Common
{
    public partial class Globals
    {
        public const float FRAME_LENGTH = Simulation.FIXED_DELTA;
    }
}
