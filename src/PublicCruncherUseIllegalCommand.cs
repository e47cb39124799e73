using BepInEx.Configuration;
using SpyraxiCore;
using System.Linq;
using UnityEngine;

namespace GameBalanceOptions
{
    /// <summary>
    /// Keeps the player's illegal-action flag set for as long as the computer the player is at is
    /// logged in as someone else, polled every 0.2 seconds.
    /// </summary>
    internal sealed class PublicCruncherUseIllegalCommand : ModCommand<bool>
    {
        private const float SECONDS_PER_TICK = 0.2f;

        public PublicCruncherUseIllegalCommand(ConfigFile config) : base(config) { }

        private WaitInstruction? _waitInstruction;

        protected override string ConfigSettingKey => "PublicCruncherUseIllegal";
        protected override string ConfigSettingCategory => "Interactables";
        protected override string ConfigSettingDescription => "If true, using a cruncher when logged in as someone else will constitute an illegal action.";
        protected override bool DefaultValue => true;

        public override void NotifyUndoAndSuspendEffects()
        {
            OnSettingChanged(false);
            base.NotifyUndoAndSuspendEffects();
        }

        protected override void OnSettingChanged(bool newValue)
        {
            // Cancels the previous poll so that repeated enables never leave two polls writing the
            // flag.
            _waitInstruction?.Cancel();

            if (!newValue)
            {
                // Clears the flag right away, since no poll will reset it after cancelling.
                Player.Instance.illegalActionActive = false;
                return;
            }

            // The last argument is the largest ulong, so the poll keeps running until it is
            // cancelled.
            _waitInstruction = new WaitInstruction(SECONDS_PER_TICK, () =>
            {
                // A computer counts only once past the boot and login screens, with a cursor
                // shown, and only while the player is at this computer.
                var computersInUseIllegally = GameObject.FindObjectsOfType<ComputerController>()
                    .Where(cc =>
                        cc.loggedInAs != Player.Instance &&
                        cc.currentApp.name != "Boot" &&
                        cc.currentApp.name != "Login" &&
                        cc.cursorImage != null &&
                        Player.Instance.computerInteractable != null &&
                        cc.ic.interactable == Player.Instance.computerInteractable);

                Player.Instance.illegalActionActive = computersInUseIllegally.Any();
            }, ulong.MaxValue);
        }
    }
}
