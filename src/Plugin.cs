/*
 * Entry point: on load it binds the settings, applies the Harmony patches in Patches and registers
 * as a session mod.
 */
using BepInEx;
using HarmonyLib;

namespace VoidCrewAutoRecycle
{
    [BepInPlugin(Id, "Auto Recycle Tiers", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Id = "voidcrew.autorecycletiers";

        internal static BepInEx.Logging.ManualLogSource Log;

        void Awake()
        {
            // Set first so every later step can log.
            Log = Logger;
            Settings.Bind(Config);
            new Harmony(Id).PatchAll(typeof(Patches));
            // A failed registration is only logged, and loading goes on.
            try { ModdingUtils.RegisterSessionMod(); Log.LogInfo("Registered as a session mod"); }
            catch (System.Exception e) { Log.LogWarning("Could not register as a session mod: " + e.Message); }
            Log.LogInfo("Auto Recycle Tiers loaded");
        }
    }
}
