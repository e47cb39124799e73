using BepInEx.Configuration;
using CLSS;
using SpyraxiCore;
using System.Collections.Generic;
using System.Linq;
using static GameplayController;

namespace GameBalanceOptions
{
    /// <summary>
    /// Hides passcode notes by turning reading off on their presets and removing the "Inspectable"
    /// action; every preset changed this way is recorded so the change can be undone.
    /// </summary>
    internal sealed class NoPasscodeNotesCommand : ModCommand<bool>
    {
        public NoPasscodeNotesCommand(ConfigFile config) : base(config) { }

        private List<InteractableController>? _interactableControllers;
        /// <summary>
        /// Ids of every note tied to a room or human passcode. It is emptied whenever the change is
        /// undone and refilled on every enable, so it holds the notes of the city loaded now.
        /// </summary>
        private readonly HashSet<int> _passcodeNoteIds = new();
        /// <summary>
        /// Presets changed by this command. A preset may appear more than once, since several notes
        /// can share one preset.
        /// </summary>
        private readonly List<InteractablePreset> _presetsDisabledInspect = new();

        protected override string ConfigSettingKey => "NoPasscodeNotes";
        protected override string ConfigSettingCategory => "Interactables";
        protected override string ConfigSettingDescription => "If true, passcode notes will not be readable.";
        protected override bool DefaultValue => false;

        /// <summary>
        /// Applies the same change to notes that spawn or respawn after the setting was turned on.
        /// The change is made to the shared preset, so every interactable using that preset is
        /// affected, not only the note.
        /// </summary>
        public override void NotifyInteractableSpawnOrRespawn(Interactable interactable)
        {
            var id = interactable.id;

            // An id of zero is skipped before the set lookup.
            if (id == 0)
                return;

            if (!_entry.Value)
                return;

            if (!_passcodeNoteIds.Contains(id))
                return;

            var preset = interactable.preset;
            preset.readingEnabled = false;
            preset.RemoveAction("Inspectable");
            _presetsDisabledInspect.Add(preset);
        }

        /// <summary>
        /// Restores the presets first (OnSettingChanged with false only undoes changes) and then
        /// runs the base undo.
        /// </summary>
        public override void NotifyUndoAndSuspendEffects()
        {
            OnSettingChanged(false);
            base.NotifyUndoAndSuspendEffects();
        }

        /// <summary>
        /// Always restores the previously changed presets before applying again. Without this,
        /// toggling on twice would record the same presets twice, and turning the setting off would
        /// leave notes unreadable.
        /// </summary>
        protected override void OnSettingChanged(bool newValue)
        {
            _presetsDisabledInspect.AddActionToAll("Inspectable");
            _presetsDisabledInspect.ForEach(p => p.readingEnabled = true);
            _presetsDisabledInspect.Clear();
            _passcodeNoteIds.Clear();

            if (!newValue)
                return;

            // The scan of rooms and humans runs on every enable, because another city may have
            // been loaded since. It gathers passcodes into a HashSet so a passcode shared by a room
            // and a human adds its notes once.
            var rooms = ModHelpers.FindAllWithCast<NewRoom>();
            var humans = ModHelpers.FindAllWithCast<Human>();

            var allPasscodes = new HashSet<Passcode>();

            rooms
                .Where(r => r.passcode != null)
                .ForEach(r => allPasscodes.Add(r.passcode));

            humans
                .Where(h => h.passcode != null)
                .ForEach(h => allPasscodes.Add(h.passcode));

            foreach (var passcode in allPasscodes)
            {
                foreach (var note in passcode.notes)
                {
                    _passcodeNoteIds.Add(note);
                }
            }

            // The controller list is rebuilt on every enable, because interactables in the scene
            // change between calls.
            _interactableControllers = ModHelpers.FindAllWithCast<InteractableController>();

            _interactableControllers.ForEach(ic =>
            {
                // Controllers without an interactable or preset are skipped, since there is
                // nothing to change on them.
                if (ic.interactable == null)
                    return;

                if (ic.interactable.preset == null)
                    return;

                if (!_passcodeNoteIds.Contains(ic.interactable.id))
                    return;

                var p = ic.interactable.preset;
                p.readingEnabled = false;
                p.RemoveAction("Inspectable");
                _presetsDisabledInspect.Add(p);
            });
        }
    }
}
