using System.Collections.Generic;

namespace MarkerMod.Managers;

internal static class PaintPersistenceManager
{
    // The puddles that paintballs leave. The game's data is not here: check this ID against it.
    private static readonly HashSet<int> PaintPuddleIDs = new() { 20300 };

    // A century: outlasts any play session, yet a game time plus it can't overflow.
    internal const long PermanentLifetimeMilliseconds = 100L * 365 * 24 * 60 * 60 * 1000;

    internal static bool IsPaintPuddle(int masterId) => PaintPuddleIDs.Contains(masterId);
}
