using HarmonyLib;

namespace GameBalanceOptions
{
    public static class HarmonyOverridesV33_17
    {
        /// <summary>
        /// Returning false skips the game's AddAwarenessIcon. Icons are suppressed only while the
        /// command's setting is on.
        /// </summary>
        [HarmonyPatch(typeof(InterfaceController), nameof(InterfaceController.AddAwarenessIcon))]
        internal static class InterfaceController_AddAwarenessIcon
        {
            internal static bool Prefix()
            {
                // Lets the original run if the prefix fires before the command has been created.
                if (Plugin.AlertIndicatorsAndOutlineOffCommand == null)
                    return true;

                return !Plugin.AlertIndicatorsAndOutlineOffCommand.SettingIsOn;
            }
        }

        /// <summary>
        /// Prefix on SetOutlineActive: a true return lets the original run. Turning an outline on is
        /// skipped only while the command's setting is on.
        /// </summary>
        [HarmonyPatch(typeof(OutlineController), nameof(OutlineController.SetOutlineActive))]
        internal static class OutlineController_SetOutlineActive
        {
            internal static bool Prefix(bool val)
            {
                if (Plugin.AlertIndicatorsAndOutlineOffCommand == null)
                    return true;

                return !val || !Plugin.AlertIndicatorsAndOutlineOffCommand.SettingIsOn;
            }
        }
    }
}
