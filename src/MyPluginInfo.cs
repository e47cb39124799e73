namespace GameBalanceOptions
{
    /// <summary>
    /// The GUID is also the Harmony id, so changing it changes which patches UnpatchSelf removes.
    /// </summary>
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "GameBalanceOptions";
        public const string PLUGIN_NAME = "GameBalanceOptions";
        public const string PLUGIN_VERSION = "3.1.3-BE667";
    }
}
