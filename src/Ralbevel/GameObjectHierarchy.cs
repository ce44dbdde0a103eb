/*
 * Walks Unity transform hierarchies downward from a root, upward through parents, and across the
 * root objects of every loaded scene. The downward walk is a recursive pre-order visit in which
 * the visitor's return value decides whether a node's children are entered. The unconditional
 * for-each and list-collecting helpers wrap it with a visitor that always returns true. The upward
 * helpers follow Transform.parent until it is null or the callback stops them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Ralbevel {
    public static class GameObjectHierarchy
    {
        public static void ForEachGameObjectInAllLoadedScenes(Action<GameObject> action) {
            int sceneCount = SceneManager.sceneCount;
            // Copies the scenes into an array first, so the loop works on the scene set as it was
            // counted before any action runs.
            Scene[] loadedScenes = new Scene[sceneCount];
            for (int i = 0; i < sceneCount; i++)
                loadedScenes[i] = SceneManager.GetSceneAt(i);
 
            foreach (Scene scene in loadedScenes) {
                // Not sure if this is needed, but after the Apple IAP test failure submission I'm a bit scared of this
                if (scene.isLoaded == false || scene.IsValid() == false) { continue; }

                foreach (GameObject root in scene.GetRootGameObjects()) {
                    ForEachGameObjectUnder(root, action);
                }
            }
        }

        public static void VisitGameObjectsUnder(GameObject root, Func<GameObject,bool> visitor) {
            // Returning false skips the whole subtree below this object, but the object itself has
            // already been visited.
            if (visitor(root)) {
                Transform t = root.transform;
                int childCount = t.childCount;
                for (int i = 0; i < childCount; i++) {
                    VisitGameObjectsUnder(t.GetChild(i).gameObject, visitor);
                }
            }
        }

        public static void ForEachGameObjectUnder(GameObject root, Action<GameObject> action) {
            VisitGameObjectsUnder(root, go => {action(go); return true;});
        }

        public static void VisitParentGameObjects(GameObject root, Func<GameObject,bool> visitor) {
            Transform parent = root.transform;
            // The starting object itself is visited first, and a false return stops the climb.
            while (parent != null && visitor(parent.gameObject)) {
                parent = parent.parent;
            }
        }

        public static GameObject FindFirstMatchingParent(GameObject root, Func<GameObject,bool> predicate) {
            Transform parent = root.transform;
            while (parent != null && !predicate(parent.gameObject)) {
                parent = parent.parent;
            }
            return parent != null ? parent.gameObject : null;
        }

        public static List<GameObject> GetAllGameObjectsUnder(GameObject root, bool includeRoot) {
            var allGameObjects = new List<GameObject>();
            ForEachGameObjectUnder(root, allGameObjects.Add);
            if (!includeRoot) {
                // Pre-order traversal puts the root at index 0, so removing that entry drops only
                // the root.
                allGameObjects.RemoveAt(0);
            }
            return allGameObjects;
        }

        public static string FullNamePath(GameObject go) {
            List<string> parts = new List<string>();
            Transform parent = go.transform;
            do {
                go = parent.gameObject;
                parts.Add(go.name);
                parent = parent.parent;
            } while (parent != null);
            parts.Reverse();
            return string.Join(" > ", parts.ToArray());
        }
    }
}
