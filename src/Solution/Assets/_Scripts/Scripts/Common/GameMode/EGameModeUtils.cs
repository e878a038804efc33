/*
 * Tests EGameMode values against a bit mask by casting both to int, so a mode matches a flag only
 * if their bits overlap.
 */
using System;

namespace Common
{
    public static class EGameModeUtils
    {
        [Flags]
        public enum Flags
        {
            None = 0,
            Tutorial = 1 << 0,
            /// <summary>
            /// Bit 1 (value 2) is skipped, so Ranked is 4.
            /// </summary>
            Ranked = 1 << 2,
            Casual = 1 << 3,
            Challenge = 1 << 4,
            ArenaTraining = 1 << 5,
            Campaign = 1 << 6,
            Any = Tutorial | Ranked | Casual | Challenge | ArenaTraining | Campaign
        }

        public static bool IsTutorial(this EGameMode mode)
        {
            return mode.HasAnyFlag(Flags.Tutorial);
        }

        public static bool UpdatesElo(this EGameMode mode)
        {
            return mode.HasAnyFlag(Flags.Ranked);
        }

        public static bool HasAnyFlag(this EGameMode mode, Flags flags)
        {
            // Any shared bit counts, so testing against Any is true for a mode sharing a bit with
            // any of the six flags.
            return ((int)mode & (int)flags) != 0;
        }
    }
}
