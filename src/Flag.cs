/*
 * Swaps the texture on this object's renderer material according to a code looked up in an
 * inspector-filled list, starting with the "en" entry when the list has any entries. The first
 * entry whose code matches wins; a missing code logs an error and assigns a null texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Flag : MonoBehaviour
{
    [Serializable]
    public struct FlagCode
    {
        public string code;

        public Texture flagTexture;
    }

    public List<FlagCode> flags = new List<FlagCode>();

    private void Awake()
    {
        if (flags.Count > 0)
        {
            gameObject.GetComponent<Renderer>().material.mainTexture = GetFlag("en");
        }
    }

    private Texture GetFlag(string code)
    {
        for (int i = 0; i < flags.Count; i++)
        {
            if (flags[i].code == code)
            {
                return flags[i].flagTexture;
            }
        }
        Debug.LogError("Couldn't find flag code " + code);
        return null;
    }

    public void SetFlag(string code)
    {
        gameObject.GetComponent<Renderer>().material.mainTexture = GetFlag(code);
    }

    /// <summary>
    /// Hides or shows the renderer only; the assigned texture is kept.
    /// </summary>
    public void SetVisible(bool visible)
    {
        gameObject.GetComponent<Renderer>().enabled = visible;
    }
}
