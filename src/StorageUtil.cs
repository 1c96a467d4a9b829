/*
 * Thin static wrappers over Unity's PlayerPrefs for strings, floats and ints. Every saved value in
 * these files goes through them, and each getter returns its default when the key was never set.
 */
using UnityEngine;

public class StorageUtil : Object {
    #region STRING
    public static string GetValue(string name, string defValue = "") {
        return PlayerPrefs.GetString(name, defValue);
    }
    public static void SetValue(string name, string val) {
        PlayerPrefs.SetString(name, val);
    }
    #endregion

    #region FLOAT
    public static float GetValueFloat(string name, float defValue = 0) {
        return PlayerPrefs.GetFloat(name, defValue);
    }
    public static void SetValueFloat(string name, float val) {
        PlayerPrefs.SetFloat(name, val);
    }
    #endregion

    #region INT
    public static int GetValueInt(string name, int defValue = 0) {
        return PlayerPrefs.GetInt(name, defValue);
    }
    public static void SetValueInt(string name, int val) {
        PlayerPrefs.SetInt(name, val);
    }
    #endregion
}
