using BepInEx.Configuration;
using GameBalanceOptions;
using SpyraxiCore;
using System.IO;
using UnityEngine.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameBalanceOptions.Tests
{
    /// <summary>
    /// The host's part, as the example plays it: a new city and a plug-in loaded on it for each test,
    /// with the settings file holding only the given lines. The last test's plug-in is switched off
    /// and unloaded first, and the game's hooks forget it, so it answers no later test.
    /// </summary>
    internal static class Host
    {
        internal const string CONFIG_PATH = "BepInEx/config/GameBalanceOptions.cfg";

        internal static Plugin Plugin { get; private set; }
        internal static City City { get; private set; }

        internal static void Load(string settings = "")
        {
            if (Plugin != null)
            {
                Setting<bool>("General", "EnablePlugin").Value = false;
                Plugin.Unload();
            }
            foreach (var hook in typeof(HarmonyHooksV33_17).GetFields())
                ((UnityEventBase)hook.GetValue(null)).RemoveAllListeners();

            NewCity();
            Directory.CreateDirectory(Path.GetDirectoryName(CONFIG_PATH));
            File.WriteAllText(CONFIG_PATH, settings);
            Plugin = new Plugin();
            Plugin.Load();
        }

        internal static void Start(string settings = "")
        {
            Load(settings);
            HarmonyHooksV33_17.OnGameStart.Invoke();
        }

        /// <summary>
        /// The game unloads the city it had and loads another.
        /// </summary>
        internal static void NewCity()
        {
            foreach (var obj in UnityEngine.Object.FindObjectsOfType<UnityEngine.Object>())
                UnityEngine.Object.Destroy(obj);
            City = new City();
        }

        internal static ConfigEntry<T> Setting<T>(string section, string key) =>
            Plugin.Config.Bind(section, key, default(T), "");
    }
}
