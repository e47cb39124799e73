/*
 * Connects this BepInEx plugin for Shadows of Doubt to a list of mod commands, forwarding game
 * lifecycle events from the SpyraxiCore hooks to each command in list order. Load binds an
 * EnablePlugin setting, subscribes to the hooks and builds the command list. At each game start
 * the setting's value decides whether Harmony patches are applied and the commands started. The
 * _blockCommands flag gates save and custom-event forwarding, while pause, loading and spawn
 * events always reach the commands. Around a save, commands undo their effects first and redo them
 * afterwards through a deferred WaitInstruction.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using SpyraxiCore;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace GameBalanceOptions
{
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    [BepInDependency("SpyraxiCore", BepInDependency.DependencyFlags.HardDependency)]
    [BepInProcess("Shadows of Doubt.exe")]
    public class Plugin : BasePlugin, IPlugin
    {
        internal static ManualLogSource Logger;
        /// <summary>
        /// Holds the same instance that Load also adds to _commands, so it gets every notification
        /// and can also be reached statically.
        /// </summary>
        internal static AlertIndicatorsAndOutlineOffCommand AlertIndicatorsAndOutlineOffCommand;
        internal static Harmony Harmony;

        /// <summary>
        /// Reset at each game start; the first enable in a game sends NotifyGameStarted, and any
        /// later enable in that game sends a redo instead.
        /// </summary>
        private bool _hasBeenEnabledOnceThisGame;
        private ConfigEntry<bool> _pluginEntry;

        internal List<IModCommand> _commands = new();

        /// <summary>
        /// Starts true, so no save or custom events reach commands until OnPluginEnabled(true)
        /// runs.
        /// </summary>
        private bool _blockCommands = true;
        
        public Plugin() { }

        public override void Load()
        {
            // Plugin startup logic
            Logger = Log;

            Logger.LogInfo($"Plugin {MyPluginInfo.PLUGIN_NAME} is loaded!");

            // Writes every setting change to the config file as soon as it is set.
            Config.SaveOnConfigSet = true;

            _pluginEntry = Config.Bind(
                "General",
                "EnablePlugin",
                true,
                "If true, enable the plugin. Otherwise the plugin will be turned off.");

            // Fires for any setting in this config. Only EnablePlugin toggles the plugin, and it
            // calls with firstTimeThisGame false, so a runtime disable tells every command to
            // undo.
            Config.SettingChanged += (_, args) =>
            {
                if (args.ChangedSetting.Definition.Key != "EnablePlugin")
                    return;

                OnPluginEnabled((bool)args.ChangedSetting.BoxedValue);
            };

            HarmonyHooksV33_17.OnGameStart.AddListener(OnGameStart_Plugin);
            HarmonyHooksV33_17.OnMainMenuStart.AddListener(OnMainMenuStart_Plugin);
            HarmonyHooksV33_17.OnPreSave.AddListener(OnPreSave_Plugin);
            HarmonyHooksV33_17.OnPostSave.AddListener(OnPostSave_Plugin);
            HarmonyHooksV33_17.OnGamePauseChange.AddListener(OnGamePauseChange_Plugin);
            HarmonyHooksV33_17.OnGameTransitionToLoading.AddListener(OnGameTransitionToLoading_Plugin);
            HarmonyHooksV33_17.OnInteractableSpawnOrRespawn.AddListener(OnInteractableSpawnOrRespawn_Plugin);
            // These lambdas turn parameterless hook events into the string constants below, which
            // reach the commands through NotifyCustom.
            HarmonyHooksV33_17.OnMurderDetected.AddListener(() => OnCustomEvent_Plugin(ON_MURDER_DETECTED));
            HarmonyHooksV33_17.OnPlayerKnockedOut.AddListener(() => OnCustomEvent_Plugin(ON_PLAYER_KNOCKED_OUT));

            // Conditional commands.
            _commands.Add(new GovDatabaseProhibitedInMedicalCommand(Config));
            _commands.Add(new PublicCruncherUseIllegalCommand(Config));
            _commands.Add(new ItemPriceAdjustmentCommand(Config));
            _commands.Add(new NoDowntimeBetweenMurdersCommand(Config));
            _commands.Add(new NoPasscodeNotesCommand(Config));
            _commands.Add(new PauseOnMurderReportedCommand(Config));
            _commands.Add(new DisableLightbulbUnscrewCommand(Config));
            _commands.Add(new MurderersAttackInCloseProximityCommand(Config));

            AlertIndicatorsAndOutlineOffCommand = new AlertIndicatorsAndOutlineOffCommand(Config);
            _commands.Add(AlertIndicatorsAndOutlineOffCommand);

            _commands.Add(new FailCasesAfterKnockedOutCommand(Config));
        }

        /// <summary>
        /// Each enable creates a new Harmony instance and patches the whole assembly. Harmony is
        /// null if no enable has happened yet, hence the null-conditional unpatch. When called from
        /// game start, firstTimeThisGame skips the undo notifications, because no command has been
        /// started in this game yet. The disabled announcement still shows at a game start with the
        /// setting off.
        /// </summary>
        private void OnPluginEnabled(bool isEnabled, bool firstTimeThisGame = false)
        {
            if (isEnabled)
            {
                ModHelpers.Announce("GameBalanceOptions Mod Enabled", InterfaceControls.Icon.DEBUG, Color.cyan);

                Harmony = new Harmony(MyPluginInfo.PLUGIN_GUID);
                Harmony.PatchAll();
                Log.LogInfo($"Plugin {MyPluginInfo.PLUGIN_NAME} is patched!");

                _blockCommands = false;

                if (!_hasBeenEnabledOnceThisGame)
                {
                    foreach (var c in _commands)
                        c.NotifyGameStarted();

                    _hasBeenEnabledOnceThisGame = true;
                }
                else
                    OnPostSave_Plugin();
            }
            else
            {
                Harmony?.UnpatchSelf();
                Log.LogInfo($"Plugin {MyPluginInfo.PLUGIN_NAME} is no longer patched!");

                _blockCommands = true;

                if (!firstTimeThisGame)
                {
                    foreach (var c in _commands)
                        c.NotifyUndoAndSuspendEffects();
                }

                ModHelpers.Announce("GameBalanceOptions Mod Disabled", InterfaceControls.Icon.FLAG_CASE_SELECTED, Color.gray);
            }
        }

        private void OnPostSave_Plugin()
        {
            if (_blockCommands)
                return;

            Logger.LogDebug("OnPostSave Plugin");

            // The redo runs through WaitInstruction instead of inline, after the save hook has
            // returned.
            new WaitInstruction(1f, () =>
            {
                foreach (var c in _commands)
                    c.NotifyRedoAndContinueEffects();
            }, 0, this);
        }

        private void OnPreSave_Plugin()
        {
            if (_blockCommands)
                return;

            Logger.LogDebug("OnPreSave Plugin");

            // Every command undoes its effects before the save; OnPostSave_Plugin later tells them
            // to redo.
            foreach (var c in _commands)
                c.NotifyUndoAndSuspendEffects();
        }

        internal void OnMainMenuStart_Plugin()
        {
            Logger.LogDebug("Main menu start detected");
            Logger.LogDebug($"Game build number: {Game.Instance.buildID}");
        }

        internal void OnGameStart_Plugin()
        {
            Logger.LogDebug("Game start detected");

            // Clears the per-game flag first, so enabling sends NotifyGameStarted for this new
            // game.
            _hasBeenEnabledOnceThisGame = false;
            OnPluginEnabled(_pluginEntry.Value, true);
        }

        /// <summary>
        /// Has no _blockCommands check, so commands get pause changes even while the plugin is
        /// disabled.
        /// </summary>
        internal void OnGamePauseChange_Plugin(bool isPaused)
        {
            foreach (var c in _commands)
                c.NotifyGamePauseChange(isPaused);
        }

        internal void OnGameTransitionToLoading_Plugin()
        {
            foreach (var c in _commands)
                c.NotifyGameTransitionToLoading();
        }

        internal void OnInteractableSpawnOrRespawn_Plugin(Interactable interactable)
        {
            foreach (var c in _commands)
                c.NotifyInteractableSpawnOrRespawn(interactable);
        }

        internal void OnCustomEvent_Plugin(string eventDesc)
        {
            Logger.LogDebug($"{eventDesc} detected");

            // The gate comes after the log, so detections are still logged while disabled.
            if (_blockCommands)
                return;

            foreach (var c in _commands)
                c.NotifyCustom(eventDesc);
        }

        public override bool Unload()
        {
            // Calls listeners on the static event before the base unload runs.
            OnPluginUnload.Invoke();
            return base.Unload();
        }

        /// <summary>
        /// Static, so one event exists for all instances; the explicit IPlugin member below exposes
        /// this same event.
        /// </summary>
        public static UnityEvent OnPluginUnload = new();

        UnityEvent IPlugin.OnPluginUnload => OnPluginUnload;

        ManualLogSource IPlugin.Logger => Logger;

        internal const string ON_MURDER_DETECTED = "OnMurderDetected";
        internal const string ON_PLAYER_KNOCKED_OUT = "OnPlayerKnockedOut";
    }
}
