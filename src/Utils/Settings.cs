/*
 * Names two chat-window setting keys, which take the default values 0 and 1.
 */
namespace SolleVel.Utils
{
    public enum Settings {
        ChatWindowFontSize,
        ChatWindowSettings
    }
}
