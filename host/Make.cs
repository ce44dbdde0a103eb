// Helpers for the scene builders: the kinds of objects a Unity scene holds (a game object with its
// transform, a text, a button with its collider, a renderer, a texture or sound asset). The roots
// of a scene stay inactive while it is built, so that no Awake runs before the fields are wired;
// Activate then wakes them in order, as a scene load does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public static class Make
{
    private static readonly List<GameObject> roots = new List<GameObject>();
    private static readonly AudioClip click = Clip("click");

    public static GameObject Root(string name, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.localPosition = new Vector3(x, y, z);
        roots.Add(go);
        return go;
    }

    public static GameObject Object(GameObject parent, string name, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    // An object that the scene holds inactive (a root so made stays inactive after Activate).
    public static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        roots.Remove(go);
        return go;
    }

    // An object with a user interface rect of the given size.
    public static RectTransform Rect(GameObject parent, string name, float width, float height)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(width, height);
        return rt;
    }

    public static MeshRenderer Mesh(GameObject parent, string name, float x = 0, float y = 0, float z = 0)
    {
        return Object(parent, name, x, y, z).AddComponent<MeshRenderer>();
    }

    // A 3D text as the scene holds it: its TextMesh and the MeshRenderer that draws it.
    public static TextMesh Text(GameObject parent, string name, string text, float x = 0, float y = 0)
    {
        GameObject go = Object(parent, name, x, y);
        go.AddComponent<MeshRenderer>();
        TextMesh textMesh = go.AddComponent<TextMesh>();
        textMesh.text = text;
        return textMesh;
    }

    // A text that the game translates and writes in capitals.
    public static MenuText Label(GameObject parent, string name, string text, float x = 0, float y = 0)
    {
        return Text(parent, name, text, x, y).gameObject.AddComponent<MenuText>();
    }

    public static UnityEngine.UI.Text UIText(GameObject parent, string name, string text = "")
    {
        UnityEngine.UI.Text uiText = Rect(parent, name, 200, 50).gameObject.AddComponent<UnityEngine.UI.Text>();
        uiText.text = text;
        return uiText;
    }

    public static BoxCollider Collider(GameObject go, float width, float height, int layer = 0)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(width, height, 1);
        go.layer = layer;
        return box;
    }

    // The game's own button: a box that takes the touch, its picture and its label (none if null).
    public static T Button<T>(GameObject parent, string name, string label, float x = 0, float y = 0, float width = 3, float height = 1.2f) where T : Button
    {
        GameObject go = Object(parent, name, x, y);
        Collider(go, width, height);
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture")) { mainTexture = Texture(name) };
        T button = go.AddComponent<T>();
        button.pressedTexture = Texture(name + " pressed");
        button.clickSound = click;
        if (label != null)
        {
            Label(go, name + " label", label, 0, 0);
        }
        return button;
    }

    public static Button Button(GameObject parent, string name, string label, float x = 0, float y = 0, float width = 3, float height = 1.2f)
    {
        return Button<Button>(parent, name, label, x, y, width, height);
    }

    // A user interface button whose click calls what the scene wired to it.
    public static UnityEngine.UI.Button UIButton(GameObject parent, string name, string label, params UnityAction[] onClick)
    {
        RectTransform rt = Rect(parent, name, 160, 160);
        rt.gameObject.AddComponent<UnityEngine.UI.Image>();
        UnityEngine.UI.Button button = rt.gameObject.AddComponent<UnityEngine.UI.Button>();
        foreach (UnityAction call in onClick)
        {
            button.onClick.AddListener(call);
        }
        UIText(rt.gameObject, name + " label", label);
        return button;
    }

    public static ParticleSystem Particles(GameObject parent, string name)
    {
        return Object(parent, name).AddComponent<ParticleSystem>();
    }

    public static Texture2D Texture(string name)
    {
        return new Texture2D(256, 256) { name = name };
    }

    public static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    // Wakes the roots built since the last call, in the order they were made.
    public static void Activate()
    {
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
        roots.Clear();
    }
}
