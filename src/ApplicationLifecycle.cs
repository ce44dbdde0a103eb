/*
 * Relays Unity's pause, resume and quit callbacks to C# events. The instance is created lazily on
 * first access, on a GameObject kept across scene loads. The events start with empty handlers, so
 * they can be raised with no subscribers.
 */
using System;
using UnityEngine;

public class ApplicationLifecycle : MonoBehaviour
{
    public event Action onApplicationPaused = () => {};
    public event Action onApplicationUnpaused = () => {};
    public event Action onApplicationAboutToQuit = () => {};

    static ApplicationLifecycle instance_;

    public static ApplicationLifecycle instance
    {
        get
        {
            if (instance_ == null)
            {
                var singletonObject = new GameObject("ApplicationLifecycle");
                DontDestroyOnLoad(singletonObject);
                instance_ = singletonObject.AddComponent<ApplicationLifecycle>();
            }
            return instance_;
        }
    }

    public bool applicationIsPaused { get; private set; }

    void OnApplicationPause(bool isPaused)
    {
        Debug.Log("OnApplicationPause " + isPaused);
        // Set before the handlers run, so they already see the new state.
        applicationIsPaused = isPaused;
        if (isPaused)
        {
            onApplicationPaused();
        } else
        {
            onApplicationUnpaused();
        }
    }

    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
        onApplicationAboutToQuit();
    }
}
