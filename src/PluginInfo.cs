/*
 * Identity constants for the plugin; Plugin's BepInPlugin attribute uses its own literal values
 * instead.
 */
namespace IAmYourBeastArchipelago
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "IAmYourBeastArchipelago";
        public const string PLUGIN_NAME = "IAmYourBeastArchipelago";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
