/*
 * Checks the option that hides alert indicators and outlines. Each test loads a fresh city through
 * Host and makes the game spot the player by calling the two patched methods directly, then reads
 * the seen icon and outline back. Changing settings mid-game and raising the save and loading
 * hooks show when the hiding is lifted.
 */
using SpyraxiCore;
using Xunit;

namespace GameBalanceOptions.Tests
{
    public class AlertTests
    {
        /// <summary>
        /// The whole settings file that Host writes before loading the plug-in, in config-file
        /// form.
        /// </summary>
        private const string ALERTS_OFF = "[Other]\nAlertIndicatorsAndOutlineOff = true\n";

        /// <summary>
        /// The game spots the player: an awareness icon and the outline shown. Returns whether both
        /// showed.
        /// </summary>
        private static bool Spotted()
        {
            // Compared with the count before the call, since the same city is spotted twice in one
            // test.
            var icons = Host.City.Interface.awarenessIconsShown;
            Host.City.Outline.outlineActive = false;
            Host.City.Interface.AddAwarenessIcon();
            Host.City.Outline.SetOutlineActive(true);
            return Host.City.Interface.awarenessIconsShown == icons + 1 && Host.City.Outline.outlineActive;
        }

        private static bool SeenIconShown =>
            Host.City.Controls.seenIcon.gameObject.activeSelf && Host.City.Controls.seenJuice.enabled;

        [Fact]
        public void AlertIndicatorsAndOutlineOff_HidesIconsAndOutlines_AndOffShowsThem()
        {
            Host.Start(ALERTS_OFF);
            Assert.False(SeenIconShown);
            Assert.False(Spotted());
            // Switching an outline off must still work while the option is on.
            Host.City.Outline.outlineActive = true;
            Host.City.Outline.SetOutlineActive(false);
            Assert.False(Host.City.Outline.outlineActive);

            // Binding a key the plug-in already bound returns its entry, so this assignment raises
            // its change event at once.
            Host.Setting<bool>("Other", "AlertIndicatorsAndOutlineOff").Value = false;
            Assert.True(SeenIconShown);
            Assert.True(Spotted());
        }

        [Fact]
        public void IconsAndOutlinesShow_WithTheOptionOffWhilePatched_AndWithThePluginOff()
        {
            Host.Start();
            Assert.True(Spotted());

            Host.Start(ALERTS_OFF);
            Host.Setting<bool>("General", "EnablePlugin").Value = false;
            Assert.True(SeenIconShown);
            Assert.True(Spotted());
        }

        [Fact]
        public void TheSeenIconShowsAgain_BeforeLoadingAndWhileSaving()
        {
            Host.Start(ALERTS_OFF);
            HarmonyHooksV33_17.OnPreSave.Invoke();
            Assert.True(SeenIconShown);

            HarmonyHooksV33_17.OnPostSave.Invoke();
            // The icon is hidden again only once a second of game time has passed after the save.
            WaitInstruction.Tick(1f);
            Assert.False(SeenIconShown);
            HarmonyHooksV33_17.OnGameTransitionToLoading.Invoke();
            Assert.True(SeenIconShown);
        }
    }
}
