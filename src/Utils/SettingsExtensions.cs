/*
 * Stores and reads values in Unity PlayerPrefs through extension methods on Settings, each value
 * keyed by the setting's ToString text. Bools are kept as ints, and objects as JsonUtility JSON
 * strings, so one key holds one type at a time.
 */
using UnityEngine;

namespace SolleVel.Utils;

public static class SettingsExtensions
{
    public static int GetInt(this Settings setting, int defaultValue = 0) => PlayerPrefs.GetInt(setting.ToString(), defaultValue);
    public static void SetInt(this Settings setting, int value) => PlayerPrefs.SetInt(setting.ToString(), value);
    
    public static float GetFloat(this Settings setting, float defaultValue = 0f) => PlayerPrefs.GetFloat(setting.ToString(), defaultValue);
    public static void SetFloat(this Settings setting, float value) => PlayerPrefs.SetFloat(setting.ToString(), value);
    
    public static void SetString(this Settings setting, string value) => PlayerPrefs.SetString(setting.ToString(), value);
    public static string GetString(this Settings setting, string defaultValue = "") => PlayerPrefs.GetString(setting.ToString(), defaultValue);

    /// <summary>
    /// Stored as 1 or 0; any nonzero int reads back as true.
    /// </summary>
    public static bool GetBool(this Settings setting, bool defaultValue = false) => PlayerPrefs.GetInt(setting.ToString(), defaultValue ? 1 : 0) != 0;
    public static void SetBool(this Settings setting, bool value) => PlayerPrefs.SetInt(setting.ToString(), value ? 1 : 0);

    public static void SetObject(this Settings setting, object value)
    {
        // JsonUtility serializes only the fields it supports, so unsupported members are lost on
        // the round trip.
        var json = JsonUtility.ToJson(value);
        PlayerPrefs.SetString(setting.ToString(), json);
    }

    public static T GetObject<T>(this Settings setting, T defaultValue = default)
    {
        var json = PlayerPrefs.GetString(setting.ToString(), null);
        // An empty stored string is treated the same as a missing key and gives defaultValue.
        if (string.IsNullOrEmpty(json)) return defaultValue;

        return JsonUtility.FromJson<T>(json);
    }
}
