/*
 * Swaps the displayed model by fruit type. ChangeTo instantiates the prefab listed for that fruit
 * under parent, copies the prefab's local position and rotation, and destroys the previous
 * instance. Start shows Apple if no model has been chosen yet.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FruitModelChanger : MonoBehaviour
{
    [Serializable]
    public class Model
    {
        public Level.Fruit fruit;
        public GameObject model;
    }

    public Transform parent;
    public List<Model> models = new List<Model>();
    private GameObject current;

    void Start()
    {
        if (current == null)
        {
            ChangeTo(Level.Fruit.Apple);
        }
    }

    public void ChangeTo(Level.Fruit fruit)
    {
        if (parent == null)
            parent = transform;
        foreach (Model m in models)
        {
            // Every matching entry is instantiated in turn, so with duplicates the last one
            // remains. A fruit with no entry leaves the current model in place.
            if (fruit == m.fruit)
            {
                if (current != null)
                    Destroy(current);
                current = Instantiate(m.model);
                current.transform.parent = parent;
                current.transform.localPosition = m.model.transform.localPosition;
                current.transform.localRotation = m.model.transform.localRotation;
            }
        }
    }
}
