/*
 * Registers two switches that start off under the MarkerMod category and exposes them as flags.
 * Any change to infinitePaintballs calls the display patch's Refresh.
 */
using MarkerMod.Patches;
using MelonLoader;

namespace MarkerMod.Config;

internal static class MarkerPreferences
{
    private static MelonPreferences_Entry<bool>? infinitePaintballs;
    private static MelonPreferences_Entry<bool>? keepPuddles;

    /// <summary>
    /// Before Register runs, both entries are null, so both flags read false.
    /// </summary>
    internal static bool InfinitePaintballs => infinitePaintballs?.Value == true;
    internal static bool KeepPuddles => keepPuddles?.Value == true;

    internal static void Register()
    {
        MelonPreferences_Category category = MelonPreferences.CreateCategory("MarkerMod");
        infinitePaintballs = category.CreateEntry("infinitePaintballs", false);
        keepPuddles = category.CreateEntry("keepPuddles", false);
        infinitePaintballs.OnValueChanged += (_, _) => InfinitePaintballDisplayPatch.Refresh();
    }
}
