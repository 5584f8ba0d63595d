/*
 * Stores float settings in PlayerPrefs, with volume defaulting to 1.
 */
using UnityEngine;

public class SystemSettings
{

    public static readonly string VOLUME = "VOLUME";
    public static readonly float VOLUME_DEFAULT = 1.0f;

    public SystemSettings()
    {
    }


    public static void SetValue(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static float GetValue(string key, float defaultvalue)
    {
        return PlayerPrefs.GetFloat(key, defaultvalue);
    }

    public static bool VolumeIsOpen()
    {
        // Volume counts as off only when the stored value is exactly 0. An unset key reads as 1,
        // so volume is on.
        if(GetValue(VOLUME, VOLUME_DEFAULT).Equals(0.0f))
        {
            return false;
        }
        return true;
    }
}
