/*
 * Checks the case and murder options by loading a fresh city through Host, moving game time on
 * with WaitInstruction.Tick and raising the hook events by hand, then reading state off the game
 * objects. Tick runs each due instruction at most once per call, so one long tick counts as a
 * single step.
 */
using SpyraxiCore;
using System.Linq;
using Xunit;

namespace GameBalanceOptions.Tests
{
    public class CaseTests
    {
        private const string MURDERERS_ATTACK = "[Cases]\nMurderersAttackInCloseProximity = true\nMurderersAttackInCloseProximityAttackWaitTime = 1\n";

        /// <summary>
        /// For example, Ticks(20) is ten seconds of game time in twenty steps.
        /// </summary>
        private static void Ticks(int count)
        {
            for (var i = 0; i < count; i++)
                WaitInstruction.Tick(.5f);
        }

        [Fact]
        public void NoDowntimeBetweenMurders_TriggersTheNextMurderEveryTenSecondsWhenNoneIsActive()
        {
            Host.Start();
            // Leaves no murder active, the state the loop waits for.
            Host.City.Murders.activeMurders.Clear();

            WaitInstruction.Tick(5f);
            Assert.Empty(Host.City.Murders.activeMurders);
            // Elapsed time reaches ten seconds here; TriggerNextMurder makes the first non-player
            // Human the murderer, and that is the city's citizen.
            WaitInstruction.Tick(5f);
            Assert.Equal(Host.City.Citizen, Host.City.Murders.activeMurders.Single().murderer);
        }

        [Fact]
        public void MurderersAttackInCloseProximity_MakesACloseMurdererPursueOnceSuspicionReachesOne()
        {
            Host.Start(MURDERERS_ATTACK);
            var ai = Host.City.Citizen.ai;

            // Each tick adds 0.5 less the decay of 0.5/300, so the third tick leaves it just under 1.
            Ticks(3);
            // After three steps the murderer is only startled and pursues no one.
            Assert.Equal(CitizenOutfitController.Expression.startled, ai.expression);
            Assert.Null(ai.persuing);
            Ticks(1);
            Assert.Equal(Host.City.Player, ai.persuing);
        }

        [Fact]
        public void PauseOnMurderReported_TogglesTheNotebookOnlyForAMurderReport_AndNotDuringASave()
        {
            Host.Start();

            HarmonyHooksV33_17.OnPlayerKnockedOut.Invoke();
            HarmonyHooksV33_17.OnMurderDetected.Invoke();
            // No toggle comes within one second of the report; it comes by one and a half seconds.
            WaitInstruction.Tick(1f);
            Assert.False(Host.City.Interface.notebookOpen);
            WaitInstruction.Tick(.5f);
            Assert.True(Host.City.Interface.notebookOpen);

            HarmonyHooksV33_17.OnPreSave.Invoke();
            // A report during a save must not toggle: a toggle would flip the open notebook shut.
            HarmonyHooksV33_17.OnMurderDetected.Invoke();
            WaitInstruction.Tick(2f);
            Assert.True(Host.City.Interface.notebookOpen);
        }

        [Fact]
        public void FailCasesAfterKnockedOut_ClosesEveryCaseButTheStateCases()
        {
            Host.Start("[Cases]\nFailCasesAfterKnockedOut = true\n");

            HarmonyHooksV33_17.OnPlayerKnockedOut.Invoke();
            Assert.Equal("State case", Host.City.Cases.activeCases.Single().name);
            // ShowCaseFailedMessage builds this text by putting "Case failed: " before the case
            // name.
            Assert.Contains("Case failed: Murder case", Host.City.Interface.messages);
        }

        [Fact]
        public void MurderLoops_StayStoppedWhenSwitchedOff_AndAnActiveMurderBlocksTheNext()
        {
            Host.Start("[Cases]\nNoDowntimeBetweenMurders = false\n");
            // A pause and resume must not restart the switched-off loop.
            HarmonyHooksV33_17.OnGamePauseChange.Invoke(true);
            HarmonyHooksV33_17.OnGamePauseChange.Invoke(false);
            Ticks(20);
            Assert.Single(Host.City.Murders.activeMurders);
            Assert.Equal(CitizenOutfitController.Expression.neutral, Host.City.Citizen.ai.expression);

            Host.Setting<bool>("Cases", "NoDowntimeBetweenMurders").Value = true;
            // Switched on mid-game, the loop still starts no new murder while one is active.
            Ticks(20);
            Assert.Single(Host.City.Murders.activeMurders);
        }

        [Fact]
        public void Suspicion_NeverRisesWhileThePlayerIsHardToSee_AndAnEmotionalMurdererIsSpookedInstead()
        {
            Host.Start(MURDERERS_ATTACK);
            // With this visibility lag, suspicion must stay flat over two seconds.
            Host.City.Player.visibilityLag = .4f;
            Ticks(4);
            Assert.Equal(CitizenOutfitController.Expression.neutral, Host.City.Citizen.ai.expression);

            Host.City.Player.visibilityLag = 1f;
            Host.City.Citizen.emotionality = .6f;
            Ticks(4);
            // Raised emotionality makes the murderer spooked instead of pursuing.
            Assert.Null(Host.City.Citizen.ai.persuing);
            Assert.True(Host.City.Citizen.ai.spooked > 0f);
        }
    }
}
