/*
 * Reads a PlayerPrefs string as T using the invariant culture. An unset or empty value gives
 * default(T), and a value that cannot be converted throws.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class DebugManager
{
    public static T Get<T>(string name)
    {
        string value = PlayerPrefs.GetString(name);
        return value.Length == 0 ? default(T) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
