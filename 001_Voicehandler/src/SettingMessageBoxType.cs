/*
 * Names the five entity kinds that GlobalData keeps in separate lists.
 */
namespace Voicehandler
{
    public enum SettingMessageBoxType
    {
        Owner,
        EventScene,
        Character,
        VoiceScene,
        Effect
    }
}
