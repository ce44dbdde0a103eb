/*
 * Swaps the gem model shown under a parent transform. Each change destroys the previous instance
 * and instantiates the prefab mapped to the chosen type, copying the prefab's local position and
 * rotation and taking the parent's layer. A random pick skips green gems while they are locked and
 * also passes the type to a linked Block.
 */
using System.Collections.Generic;
using Ralbevel;
using UnityEngine;

public class GemModelChanger : MonoBehaviour
{
  [PublicForEditor] public Transform parent;
  [PublicForEditor] public Block block;
  [PublicForEditor] public List<Model> models = new List<Model>();

  public GameObject currentGem { get; private set; }

  public Gem.Type currentGemType { get; private set; }

  // Use this for initialization
  void Start()
  {
    // Spawns a blue gem only if nothing was spawned before Start, so an earlier ChangeTo or
    // ChangeToRandom call wins.
    if (currentGem == null)
    {
      ChangeTo(Gem.Type.Blue);
    }
  }

  public void ChangeTo(Gem.Type gem)
  {
    currentGemType = gem;
    if (parent == null)
    {
      parent = transform;
    }
    // If no entry matches, the old model stays although currentGemType has changed; with duplicate
    // entries each replaces the one before and the last wins.
    foreach(Model model in models)
    {
      if(gem == model.gem)
      {
        if(currentGem != null)
        {
          Destroy(currentGem);
        }

        currentGem = Instantiate(model.model);
        currentGem.transform.parent = parent;
        currentGem.transform.localPosition = model.model.transform.localPosition;
        currentGem.transform.localRotation = model.model.transform.localRotation;
        currentGem.layer = parent.gameObject.layer;
      }
    }
  }

  public void ChangeToRandom()
  {
    if (parent == null)
    {
      parent = transform;
    }

    int randomModelIndex = Random.Range(0, models.Count);
    // Draws again until the pick is not green whenever green is still locked.
    while (models[randomModelIndex].gem == Gem.Type.Green && !Player.greenGemUnlocked)
    {
      randomModelIndex = Random.Range(0, models.Count);
    }
    
    Model randomModel = models[randomModelIndex];
    currentGemType = randomModel.gem;
    if (currentGem != null)
    {
      Destroy(currentGem);
    }

    if (block != null)
    {
      block.gemType = randomModel.gem;
    }

    currentGem = Instantiate(randomModel.model);
    currentGem.transform.parent = parent;
    currentGem.transform.localPosition = randomModel.model.transform.localPosition;
    currentGem.transform.localRotation = randomModel.model.transform.localRotation;
    currentGem.layer = parent.gameObject.layer;
  }

  /// <summary>
  /// Pink sits upright 0.1 below the parent's origin, every other type is turned -90 degrees about
  /// X at the origin; scale is uniform, 1 by default. A model must already be spawned.
  /// </summary>
  public void FixGemTransform(float gemScale = 1)
  {
    Transform gemTransform = currentGem.transform;
    if (currentGemType == Gem.Type.Pink)
    {
      gemTransform.localRotation = Quaternion.identity;
      gemTransform.localPosition = new Vector3(0, -0.1f, 0);
    }
    else
    {
      gemTransform.localRotation = Quaternion.Euler(-90, 0, 0);
      gemTransform.localPosition = Vector3.zero;
    }

    gemTransform.localScale = new Vector3(gemScale, gemScale, gemScale);
  }

  [System.Serializable]
  public class Model
  {
    public Gem.Type gem;
    public GameObject model;
  }

}
