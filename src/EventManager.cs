/*
 * Runs queued GameEvents one at a time in queue order. Each frame, and on every Queue call, the
 * head event is started if it is inactive, updated while it is not done, and ended and removed
 * once done. The next event is then started at once. A lazily created singleton owns the queue,
 * and extra instances destroy themselves in Awake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EventManager : MonoBehaviour
{

    private static EventManager _instance = null;

    /// <summary>
    /// The first access creates a new GameObject with this component if no instance exists yet.
    /// </summary>
    public static EventManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("EventManager").AddComponent<EventManager>();
            }
            return _instance;
        }
    }

    private LinkedList<GameEvent> _events = new LinkedList<GameEvent>();

    public event Action onEventEnded = () => { };

    void Awake()
    {
        if (_instance != null)
        {
            Debug.LogError("EventManager instance found! Deleting new one..");
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    public bool isEmpty
    {
        get { return _events.Count == 0; }
    }

    /// <summary>
    /// Updating right away means an event queued onto an empty queue starts during this call, not
    /// on the next frame.
    /// </summary>
    public void Queue(GameEvent newEvent)
    {
        _events.AddLast(newEvent);
        UpdateEvents();
    }

    /// <summary>
    /// Only the head event can be active, so only it receives End; the waiting events are dropped
    /// without being started or ended.
    /// </summary>
    public void ClearQueue()
    {
        if (_events.Count > 0)
        {
            GameEvent firstEvent = _events.First.Value;
            if (firstEvent.IsActive())
                firstEvent.End();
        }
        _events.Clear();
    }

    void Update()
    {
        UpdateEvents();
    }

    /// <summary>
    /// Start and IsDone are never checked in the same pass, so even an event that is done
    /// immediately stays active until the next update. The recursion after removal starts the
    /// following event in the same frame.
    /// </summary>
    void UpdateEvents()
    {
        if (_events.Count > 0)
        {
            GameEvent gameEvent = _events.First.Value;
            if (!gameEvent.IsActive())
                gameEvent.Start();
            else if (gameEvent.IsDone())
            {
                gameEvent.End();
                _events.RemoveFirst();
                onEventEnded();
                UpdateEvents();
            }
            else
                gameEvent.Update();
        }
    }
}
