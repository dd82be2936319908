/*
 * The three setting groups, and the boolean, range and enumeration setting types.
 */
namespace R1Sdk.Settings
{
    public enum SettingGroup
    {
        Development = 0,
        Production = 1,
        User = 2
    }

    public enum SettingType
    {
        Boolean,
        Range,
        Enumeration,
    }
}
