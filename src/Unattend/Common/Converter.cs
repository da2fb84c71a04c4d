/*
 * Maps a setting pass to a reseal mode: both audit passes give Audit and the OOBE system pass
 * gives OOBE.
 */
using UnattendUtils.Components;

namespace UnattendUtils
{
    public class Converter
    {
        public static ResealMode GetResealMode( SettingType settingType ) {
            switch( settingType ) {
                case SettingType.AuditSystem:
                    return ResealMode.Audit;
                case SettingType.AuditUser:
                    return ResealMode.Audit;
                case SettingType.OOBESystem:
                    return ResealMode.OOBE;
                // UnKnown, WindowsPE and any other value log a warning and fall back to Audit, so
                // none of them ever yields OOBE.
                case SettingType.UnKnown:
                case SettingType.WindowsPE:
                default:
                    LogWrapper.Logger.Warn("Converter GetResealMode, settingType is UnKnown! set ResealMode to Audit in default.");

                    return ResealMode.Audit;
            }
        }
    }
}
