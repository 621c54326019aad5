using MarkerMod.Config;
using MelonLoader;

[assembly: MelonInfo(typeof(MarkerMod.Core), "MarkerMod", "1.0.0", "MarkerMod")]

namespace MarkerMod;

// The loader applies the patches before it calls OnInitializeMelon.
public class Core : MelonMod
{
    public override void OnInitializeMelon() => MarkerPreferences.Register();
}
