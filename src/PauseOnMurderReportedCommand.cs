using BepInEx.Configuration;
using SpyraxiCore;

namespace GameBalanceOptions
{
    /// <summary>
    /// Pauses the game shortly after a murder is reported, by toggling the notebook button once.
    /// </summary>
    internal sealed class PauseOnMurderReportedCommand : ModCommand<bool>
    {
        /// <summary>
        /// Delay in seconds before the toggle, so the report can show before play stops.
        /// </summary>
        private const float TOGGLE_DELAY_SECONDS = 1.5f;

        public PauseOnMurderReportedCommand(ConfigFile config) : base(config) { }

        /// <summary>
        /// Mirrors the setting, but is forced false during undo so a murder detected mid-save
        /// causes no pause.
        /// </summary>
        private bool _doPause;

        protected override string ConfigSettingKey => "PauseOnMurderReported";
        protected override string ConfigSettingCategory => "Other";
        protected override string ConfigSettingDescription => "If true, will pause the game automatically a few moments after a murder is reported.";
        protected override bool DefaultValue => true;

        public override void NotifyUndoAndSuspendEffects()
        {
            _doPause = false;
            base.NotifyUndoAndSuspendEffects();
        }

        protected override void OnSettingChanged(bool newValue)
        {
            _doPause = newValue;
        }

        public override void NotifyCustom(string eventDesc)
        {
            if (!_doPause)
                return;

            // Only reacts to the murder event string that Plugin sends for OnMurderDetected.
            if (eventDesc != Plugin.ON_MURDER_DETECTED)
                return;

            // A toggle, not a set: if the notebook is already open when this fires, it closes
            // instead.
            new WaitInstruction(TOGGLE_DELAY_SECONDS, InterfaceController.Instance.ToggleNotebookButton);
        }
    }
}
