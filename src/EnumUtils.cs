/*
 * Enum helpers: look up a value by exact, case-sensitive name, returning null when none matches,
 * and get all values as a typed array.
 */
using UnityEngine;
using System;

public static class EnumUtils
{
    public static T? GetValueByName<T>(string name) where T : struct
    {
        var names = Enum.GetNames(typeof(T));
        var values = Enum.GetValues(typeof(T));
        for(int i = 0; i < names.Length; i++)
        {
            if(names[i] == name)
            {
                // Enum.GetNames and Enum.GetValues list members in the same order, so index i
                // pairs each name with its value.
                return (T)values.GetValue(i);
            }
        }
        return null;
    }

    public static T[] GetValues<T>() where T : struct 
    {
        var valuesIEnumerable = Enum.GetValues(typeof(T));
        int count = valuesIEnumerable.Length;
        T[] values = new T[count];
        for (int i = 0; i < count; i++)
        {
            values[i] = (T)valuesIEnumerable.GetValue(i);
        }
        return values;
    }
}
