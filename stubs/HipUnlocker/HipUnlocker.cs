// Stand-in for the hip-unlock mod: the plugin only asks the loader whether a plugin with this GUID
// was loaded, so this one does nothing.
using BepInEx;

[BepInPlugin("com.example.hipunlocker", "Hip Unlocker", "1.0.0")]
public class HipUnlocker : BaseUnityPlugin
{
}
