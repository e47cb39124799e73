/*
 * Checks the interactable options. Each test loads a fresh city through Host, then either flips
 * the option's bound entry or moves game time on. It reads back the presets' flags and action
 * names, the database app's allowed addresses, or the player's illegal-action flag. The spawn hook
 * and a city reload check that passcode notes are matched by interactable id, city by city.
 */
using SpyraxiCore;
using System.Linq;
using Xunit;

namespace GameBalanceOptions.Tests
{
    public class InteractableTests
    {
        /// <summary>
        /// Order counts, since the tests compare these arrays with Assert.Equal.
        /// </summary>
        private static string[] Actions(InteractablePreset preset) => preset.actionsPreset.Select(a => a.name).ToArray();

        [Fact]
        public void NoPasscodeNotes_HidesPasscodeNotesOnly_AndOffMakesThemReadable()
        {
            Host.Start();
            var setting = Host.Setting<bool>("Interactables", "NoPasscodeNotes");

            setting.Value = true;
            Assert.False(Host.City.NotePreset.readingEnabled);
            Assert.Empty(Actions(Host.City.NotePreset));
            Assert.True(Host.City.LetterPreset.readingEnabled);
            Assert.Equal(new[] { "Inspectable" }, Actions(Host.City.LetterPreset));

            setting.Value = false;
            // Switching off gives back the Inspectable action, not only the reading flag.
            Assert.True(Host.City.NotePreset.readingEnabled);
            Assert.Equal(new[] { "Inspectable" }, Actions(Host.City.NotePreset));
        }

        [Fact]
        public void DisableLightbulbUnscrew_FixesEveryLamp_AndOffFreesThem()
        {
            Host.Start();
            var setting = Host.Setting<bool>("Interactables", "DisableLightbulbUnscrew");

            setting.Value = true;
            Assert.False(Host.City.LampPreset.allowUnscrewed);
            Assert.Empty(Actions(Host.City.LampPreset));

            setting.Value = false;
            Assert.True(Host.City.LampPreset.allowUnscrewed);
            Assert.Equal(new[] { "Bulb" }, Actions(Host.City.LampPreset));
        }

        [Fact]
        public void GovDatabaseProhibitedInMedical_KeepsTheAppToEnforcerOffices_AndOffAddsHospitalWards()
        {
            Host.Start();
            var setting = Host.Setting<bool>("Interactables", "GovDatabaseProhibitedInMedical");
            string Addresses() => string.Join(", ", Host.City.GovDatabase.onlyInAddresses);

            // The names print alone because Object.ToString here returns only the name.
            Assert.Equal("EnforcerOffice", Addresses());
            // Off, on and off again must leave the hospital ward added once, not twice.
            setting.Value = false;
            setting.Value = true;
            setting.Value = false;
            Assert.Equal("EnforcerOffice, HospitalWard", Addresses());
        }

        [Fact]
        public void PublicCruncherUseIllegal_FlagsThePlayerAtAComputerLoggedInAsAnother_AndOffClearsIt()
        {
            Host.Start();
            var player = Host.City.Player;

            // With no computer in use, the 0.2-second tick leaves the player unflagged.
            WaitInstruction.Tick(.2f);
            Assert.False(player.illegalActionActive);
            // One shared Interactable puts the player at the city's computer, which is logged in
            // as someone else.
            player.computerInteractable = Host.City.Computer.ic.interactable = new Interactable();
            WaitInstruction.Tick(.2f);
            Assert.True(player.illegalActionActive);
            Host.City.Computer.loggedInAs = player;
            // A second computer, logged in as the citizen on the database app and whose ic holds
            // no interactable, must not flag the player, who is not at it.
            new ComputerController { loggedInAs = Host.City.Citizen, currentApp = Host.City.GovDatabase, cursorImage = new(), ic = new() };
            WaitInstruction.Tick(.2f);
            Assert.False(player.illegalActionActive);

            Host.City.Computer.loggedInAs = Host.City.Citizen;
            WaitInstruction.Tick(.2f);
            // Switching the option off clears the flag at once, before any further tick.
            Host.Setting<bool>("Interactables", "PublicCruncherUseIllegal").Value = false;
            Assert.False(player.illegalActionActive);
            WaitInstruction.Tick(1f);
            Assert.False(player.illegalActionActive);
        }

        [Fact]
        public void PasscodeNotes_SpawnedLaterOrInAnotherCity_AreHidden_AndOtherNotesAreNot()
        {
            Host.Start("[Interactables]\nNoPasscodeNotes = true\n");
            var diary = new InteractablePreset { presetName = "Diary" };
            // A fresh preset named Diary is hidden, so the match goes by the interactable's id,
            // 102.
            HarmonyHooksV33_17.OnInteractableSpawnOrRespawn.Invoke(new Interactable { id = 102, preset = diary });
            Assert.False(diary.readingEnabled);

            // Saving undoes the change, and a note spawned before it is redone stays readable.
            HarmonyHooksV33_17.OnPreSave.Invoke();
            var card = new InteractablePreset { presetName = "Card" };
            HarmonyHooksV33_17.OnInteractableSpawnOrRespawn.Invoke(new Interactable { id = 102, preset = card });
            Assert.True(card.readingEnabled);

            // The next city's passcode note has a new id, and its other note carries an id that
            // was a passcode note's in the first city.
            HarmonyHooksV33_17.OnGameTransitionToLoading.Invoke();
            Host.NewCity();
            // The new passcode note is known only through the citizen's passcode list, which names
            // id 500.
            Host.City.PasscodeNote.id = Host.City.Citizen.passcode.notes[0] = 500;
            Host.City.Letter.id = 101;
            // Starting the next game applies the option to the new city's notes.
            HarmonyHooksV33_17.OnGameStart.Invoke();
            Assert.False(Host.City.NotePreset.readingEnabled);
            Assert.True(Host.City.LetterPreset.readingEnabled);
        }

        [Fact]
        public void AComputerOnItsLoginApp_DoesNotMakeThePlayersUseIllegal()
        {
            Host.Start();
            Host.City.Player.computerInteractable = Host.City.Computer.ic.interactable = new Interactable();
            // Only the app differs from the setup that flags the player above, so the Login app
            // alone keeps the flag off.
            Host.City.Computer.currentApp = new CruncherAppPreset { name = "Login" };

            WaitInstruction.Tick(.2f);
            Assert.False(Host.City.Player.illegalActionActive);
        }
    }
}
