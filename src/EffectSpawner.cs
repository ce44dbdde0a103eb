/*
 * Clones the configured particle effect and places it under the spawner's parent at the spawner's
 * local position. It stops the clone and turns off play-on-awake so the caller decides when it
 * plays, then destroys the spawner's own object.
 */
using UnityEngine;

// generic effect prefab spawner
public class EffectSpawner : MonoBehaviour
{
    public ParticleSystem effect;

    public ParticleSystem Spawn()
    {
        if (effect != null)
        {
            GameObject effectInstance = Instantiate<GameObject>(effect.gameObject);
            ParticleSystem part = effectInstance.GetComponent<ParticleSystem>();
            // Null is returned when no effect is set or the clone has no ParticleSystem. The
            // spawner object is destroyed only on the success path.
            if (part == null)
            {
                return null;
            }
            else
            {
                part.transform.parent = transform.parent;
                part.transform.localPosition = transform.localPosition;
                if (part.isPlaying)
                    part.Stop();
                ParticleSystem.MainModule pMain = part.main;
                pMain.playOnAwake = false;
                Destroy(gameObject);
                return part;
            }
        }
        return null;
    }
}
