/*
 * Exercises the plugin's lifecycle through the test host and the simulated game hooks, using the
 * lamp unscrew setting as a visible effect. It covers config binding on load, the startup log and
 * enabled message, switching the plugin off and on, the undo and delayed reapply around a save,
 * and unloading. WaitInstruction.Tick advances the simulated clock, so the one-second reapply
 * delay can be checked at its halfway point and at its end.
 */
using SpyraxiCore;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace GameBalanceOptions.Tests
{
    public class PluginTests
    {
        private const string LAMPS_FIXED = "[Interactables]\nDisableLightbulbUnscrew = true\n";

        [Fact]
        public void LoadBindsEverySetting_AndGameStartStartsTheCommandsOnlyWhenEnabled()
        {
            Host.Load("[General]\nEnablePlugin = false\n" + LAMPS_FIXED);
            var settings = File.ReadAllText(Host.CONFIG_PATH);
            // Each bound setting is written as a "Name = " line, so counting such line starts
            // checks that all 20 are bound. Booleans are saved capitalised, as True.
            Assert.Equal(20, Regex.Matches(settings, @"^\w+ = ", RegexOptions.Multiline).Count);
            Assert.Contains("DisableLightbulbUnscrew = True", settings);

            var log = new StringWriter();
            Console.SetOut(log);
            HarmonyHooksV33_17.OnMainMenuStart.Invoke();
            Assert.Contains("Game build number: 33.17", log.ToString());

            // With EnablePlugin false in the loaded config, game start leaves lamps unscrewable
            // and posts no enabled message.
            HarmonyHooksV33_17.OnGameStart.Invoke();
            Assert.True(Host.City.LampPreset.allowUnscrewed);
            Assert.DoesNotContain("GameBalanceOptions Mod Enabled", Host.City.Interface.messages);

            // Starting with a config that omits EnablePlugin applies the lamp setting and
            // announces the mod.
            Host.Start(LAMPS_FIXED);
            Assert.False(Host.City.LampPreset.allowUnscrewed);
            Assert.Contains("GameBalanceOptions Mod Enabled", Host.City.Interface.messages);
        }

        [Fact]
        public void SwitchingThePluginOff_UndoesAndBlocks_AndOnBringsTheEffectsBackASecondLater()
        {
            Host.Start(LAMPS_FIXED + "[Cases]\nFailCasesAfterKnockedOut = true\n");
            var enable = Host.Setting<bool>("General", "EnablePlugin");

            enable.Value = false;
            // While the plugin is off, the knocked-out hook must not fail any cases, so both
            // active cases remain.
            HarmonyHooksV33_17.OnPlayerKnockedOut.Invoke();
            Assert.True(Host.City.LampPreset.allowUnscrewed);
            Assert.Equal(2, Host.City.Cases.activeCases.Count);
            Assert.Contains("GameBalanceOptions Mod Disabled", Host.City.Interface.messages);

            enable.Value = true;
            // Half a second after switching back on, lamps are still unscrewable; the effect
            // returns only at the one-second mark.
            WaitInstruction.Tick(.5f);
            Assert.True(Host.City.LampPreset.allowUnscrewed);
            WaitInstruction.Tick(.5f);
            Assert.False(Host.City.LampPreset.allowUnscrewed);
        }

        [Fact]
        public void ASave_UndoesTheEffects_AndBringsThemBackASecondAfter()
        {
            Host.Start(LAMPS_FIXED);

            HarmonyHooksV33_17.OnPreSave.Invoke();
            Assert.True(Host.City.LampPreset.allowUnscrewed);
            HarmonyHooksV33_17.OnPostSave.Invoke();
            WaitInstruction.Tick(.5f);
            Assert.True(Host.City.LampPreset.allowUnscrewed);
            WaitInstruction.Tick(.5f);
            Assert.False(Host.City.LampPreset.allowUnscrewed);
        }

        [Fact]
        public void Unload_RaisesOnPluginUnload_AndCancelsAWaitingReapply()
        {
            Host.Start(LAMPS_FIXED);
            var unloaded = false;
            Plugin.OnPluginUnload.AddListener(() => unloaded = true);

            HarmonyHooksV33_17.OnPreSave.Invoke();
            HarmonyHooksV33_17.OnPostSave.Invoke();
            // Unloading between post-save and the reapply must cancel the reapply, so after a full
            // second lamps stay unscrewable.
            Host.Plugin.Unload();
            WaitInstruction.Tick(1f);

            Assert.True(unloaded);
            Assert.True(Host.City.LampPreset.allowUnscrewed);
        }
    }
}
