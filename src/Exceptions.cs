/*
 * Runs an action and logs any exception it throws instead of rethrowing it.
 */
using UnityEngine;
using System;

public static class Exceptions
{
    public static void LogAndSwallowExceptions(Action action)
    {
        try
        {
            action();
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
    }
}
