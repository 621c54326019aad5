// Stand-in for the MelonLoader mod loader: preferences in memory, and LoadMod, as the loader loads.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MelonLoader;

public abstract class MelonMod
{
    public virtual void OnInitializeMelon() { }
}

public class MelonInfoAttribute : Attribute
{
    public Type SystemType;

    /// <summary>
    /// Only the type is kept. The name, version and author are ignored, unlike MelonLoader's
    /// attribute, which records them.
    /// </summary>
    public MelonInfoAttribute(Type type, string name, string version, string author) => SystemType = type;
}

public static class MelonHandler
{
    public static void LoadMod(string assemblyName)
    {
        Assembly assembly = Assembly.Load(assemblyName);
        Type type = assembly.GetCustomAttribute<MelonInfoAttribute>()!.SystemType;
        new Harmony(assemblyName).PatchAll(assembly);
        ((MelonMod)Activator.CreateInstance(type)!).OnInitializeMelon();
    }
}

public static class MelonPreferences
{
    internal static readonly Dictionary<string, object> Entries = new();

    public static MelonPreferences_Category CreateCategory(string identifier) => new(identifier);

    /// <summary>
    /// A missing entry throws KeyNotFoundException from the dictionary here, whereas MelonLoader's
    /// GetEntry returns null.
    /// </summary>
    public static MelonPreferences_Entry<T> GetEntry<T>(string category, string identifier) =>
        (MelonPreferences_Entry<T>)Entries[category + "." + identifier];
}

public class MelonPreferences_Category(string identifier)
{
    public MelonPreferences_Entry<T> CreateEntry<T>(string entryIdentifier, T defaultValue) =>
        (MelonPreferences_Entry<T>)(MelonPreferences.Entries[identifier + "." + entryIdentifier] =
            new MelonPreferences_Entry<T> { Value = defaultValue });
}

public class MelonPreferences_Entry<T>
{
    public event Action<T, T>? OnValueChanged;

    public T Value
    {
        get;
        set { T old = field; field = value; OnValueChanged?.Invoke(old, value); }
    } = default!;
}
