/*
 * Reads fields from a SerializationInfo during custom deserialization. Each reader wraps one
 * getter in try/catch, logs any exception to the Unity console and returns a fallback, so a
 * missing or mismatched field never aborts loading.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

// 功能描述：可序列化对象 读取工具
public static class MySerializationHelper
{
    #region int
    public static int TryGetInt(string field, SerializationInfo info, int defaultValue = 0)
    {
        try
        {
            return info.GetInt32(field);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return defaultValue;
    }
    #endregion

    #region bool
    public static bool TryGetBoolean(string field, SerializationInfo info, bool defaultValue = false)
    {
        try
        {
            return info.GetBoolean(field);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return defaultValue;
    }
    #endregion

    #region object
    public static T TryGetObject<T>(string field, SerializationInfo info)
    {
        try
        {
            // On failure, including a failed cast to T, this returns default(T), which is null for
            // reference types and zero-valued for structs.
            return (T)info.GetValue(field, typeof(T));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return default(T);
    }
    #endregion

    #region float
    public static float TryGetFloat(string field, SerializationInfo info, float defaultValue = 0)
    {
        try
        {
            // Because the double is narrowed to float, a stored value beyond float's range comes
            // back as infinity.
            return (float)info.GetDouble(field);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return defaultValue;
    }
    #endregion
}
