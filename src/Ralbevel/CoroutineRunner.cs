using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ralbevel {
    // Runs coroutines that belong to no scene object, and actions handed over from other threads,
    // on the main thread. It is created on first use and survives scene loads.
    public class CoroutineRunner : MonoBehaviour {
        private static CoroutineRunner runner;
        private readonly Queue<Action> actionsFromOtherThreads = new Queue<Action>();

        public static CoroutineRunner instance {
            get {
                if (runner == null) {
                    var go = new GameObject("CoroutineRunner");
                    DontDestroyOnLoad(go);
                    runner = go.AddComponent<CoroutineRunner>();
                }
                return runner;
            }
        }

        public void EnqueueFromOtherThread(Action action) {
            lock (actionsFromOtherThreads) {
                actionsFromOtherThreads.Enqueue(action);
            }
        }

        private void Update() {
            while (true) {
                Action action;
                lock (actionsFromOtherThreads) {
                    if (actionsFromOtherThreads.Count == 0) {
                        return;
                    }
                    action = actionsFromOtherThreads.Dequeue();
                }
                try {
                    action();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}
