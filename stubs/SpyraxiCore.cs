// Working replacement for SpyraxiCore, the maker's core library that the plug-in depends on: its mod
// commands bound to config settings, the game-time wait instructions, the game's hook events, and the
// helpers and extensions the plug-in calls, written from how the plug-in calls them.
using BepInEx.Configuration;
using BepInEx.Logging;
using CLSS;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SpyraxiCore
{
    public interface IModCommand
    {
        void NotifyGameStarted();
        void NotifyUndoAndSuspendEffects();
        void NotifyRedoAndContinueEffects();
        void NotifyGamePauseChange(bool isPaused);
        void NotifyGameTransitionToLoading();
        void NotifyInteractableSpawnOrRespawn(Interactable interactable);
        void NotifyCustom(string eventDesc);
    }

    /// <summary>
    /// A command switched by one config setting. A change to the setting is applied at once while the
    /// command runs: from the game's start until its effects are suspended or the game goes to loading.
    /// </summary>
    public abstract class ModCommand<T> : IModCommand
    {
        protected readonly ConfigEntry<T> _entry;
        private bool _running;

        protected ModCommand(ConfigFile config)
        {
            _entry = config.Bind(ConfigSettingCategory, ConfigSettingKey, DefaultValue, ConfigSettingDescription);
            _entry.SettingChanged += (_, _) =>
            {
                if (_running)
                    OnSettingChanged(_entry.Value);
            };
        }

        protected abstract string ConfigSettingKey { get; }
        protected abstract string ConfigSettingCategory { get; }
        protected abstract string ConfigSettingDescription { get; }
        protected abstract T DefaultValue { get; }

        protected abstract void OnSettingChanged(T newValue);

        public virtual void NotifyGameStarted()
        {
            _running = true;
            OnSettingChanged(_entry.Value);
        }

        public virtual void NotifyUndoAndSuspendEffects() => _running = false;

        public virtual void NotifyRedoAndContinueEffects()
        {
            _running = true;
            OnSettingChanged(_entry.Value);
        }

        public virtual void NotifyGamePauseChange(bool isPaused) { }

        public virtual void NotifyGameTransitionToLoading() => _running = false;

        public virtual void NotifyInteractableSpawnOrRespawn(Interactable interactable) { }

        public virtual void NotifyCustom(string eventDesc) { }
    }

    public interface IPlugin
    {
        UnityEvent OnPluginUnload { get; }
        ManualLogSource Logger { get; }
    }

    /// <summary>
    /// Runs an action once the given seconds of game time have passed, then again every such span,
    /// repeatCount more times (ulong.MaxValue: in effect until cancelled).
    /// </summary>
    public sealed class WaitInstruction
    {
        private static readonly List<WaitInstruction> s_waiting = new();

        private readonly float _seconds;
        private readonly Action _action;
        private ulong _repeatsLeft;
        private float _elapsed;

        public WaitInstruction(float seconds, Action action, ulong repeatCount = 0, IPlugin? plugin = null)
        {
            _seconds = seconds;
            _action = action;
            _repeatsLeft = repeatCount;
            s_waiting.Add(this);
            plugin?.OnPluginUnload.AddListener(Cancel);
        }

        /// <summary>
        /// A paused instruction does not count down.
        /// </summary>
        public bool IsPaused { get; set; }

        public void Cancel() => s_waiting.Remove(this);

        /// <summary>
        /// The game's frame loop: moves game time on. Each due instruction runs at most once a tick,
        /// in the order the instructions were made.
        /// </summary>
        public static void Tick(float deltaSeconds)
        {
            foreach (var wait in s_waiting.ToArray())
            {
                if (wait.IsPaused || !s_waiting.Contains(wait))
                    continue;

                wait._elapsed += deltaSeconds;
                if (wait._elapsed < wait._seconds)
                    continue;

                wait._elapsed -= wait._seconds;
                if (wait._repeatsLeft == 0)
                    wait.Cancel();
                else
                    wait._repeatsLeft--;

                wait._action();
            }
        }
    }

    /// <summary>
    /// The events the game raises through the patched game methods.
    /// </summary>
    public static class HarmonyHooksV33_17
    {
        public static readonly UnityEvent OnGameStart = new();
        public static readonly UnityEvent OnMainMenuStart = new();
        public static readonly UnityEvent OnPreSave = new();
        public static readonly UnityEvent OnPostSave = new();
        public static readonly UnityEvent<bool> OnGamePauseChange = new();
        public static readonly UnityEvent OnGameTransitionToLoading = new();
        public static readonly UnityEvent<Interactable> OnInteractableSpawnOrRespawn = new();
        public static readonly UnityEvent OnMurderDetected = new();
        public static readonly UnityEvent OnPlayerKnockedOut = new();
    }

    public static class ModHelpers
    {
        public static List<T> FindAllWithCast<T>() where T : UnityEngine.Object =>
            UnityEngine.Object.FindObjectsOfType<T>().ToList();

        public static void Announce(string message, InterfaceControls.Icon icon, Color colour) =>
            InterfaceController.Instance.ShowMessage(message, icon, colour);

        public static void ShowCaseFailedMessage(Case failedCase) =>
            Announce($"Case failed: {failedCase.name}", InterfaceControls.Icon.FLAG_CASE_SELECTED, Color.gray);

        /// <summary>
        /// Gives every spawned item its preset's sell price.
        /// </summary>
        public static void UpdatePrices() =>
            FindAllWithCast<InteractableController>()
                .Select(ic => ic.interactable)
                .Where(i => i?.preset != null)
                .ForEach(i => i.val = i.preset.value.x);
    }

    public static class Extensions
    {
        public static List<T> CastToList<T>(this Il2CppSystem.Collections.Generic.List<T> source) => new(source);

        public static void RemoveAction(this InteractablePreset preset, string actionName) =>
            preset.actionsPreset.RemoveAll(a => a.name == actionName);

        /// <summary>
        /// Gives each preset that lacks it the loaded actions preset of that name.
        /// </summary>
        public static void AddActionToAll(this IEnumerable<InteractablePreset> presets, string actionName)
        {
            foreach (var preset in presets.Where(p => !p.actionsPreset.Any(a => a.name == actionName)))
            {
                preset.actionsPreset.Add(UnityEngine.Object.FindObjectsOfType<InteractableActionsPreset>()
                    .First(a => a.name == actionName));
            }
        }
    }
}
