/*
 * Stores string settings in PlayerPrefs under the prefix "motion2" joined to the caller's key, and
 * saves after each write.
 */
using UnityEngine;

public class Configuration : MonoBehaviour
{
    public const string key = "motion2";

    public static void SetValue(string keyStr, string valueStr)
    {
        PlayerPrefs.SetString(key + keyStr, valueStr);
        PlayerPrefs.Save();
    }

    public static string GetValue(string keyStr)
    {
        return PlayerPrefs.GetString(key + keyStr, string.Empty);
    }

    /// <summary>
    /// A missing or empty value reads as true. Any other text goes through bool.Parse, which
    /// accepts "true" or "false" in any letter case and throws for anything else.
    /// </summary>
    public static bool GetBool(string keyStr)
    {
        var value = GetValue(keyStr);
        if (string.IsNullOrEmpty(value))
        {
            return true;
        }

        return bool.Parse(GetValue(keyStr));
    }

    public static bool HasKey(string keyStr)
    {
        return PlayerPrefs.HasKey(key + keyStr);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }
}
