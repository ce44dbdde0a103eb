/*
 * Sets the RectTransform's horizontal pivot from the camera aspect each time it is enabled, using
 * a clamped linear formula.
 */
using UnityEngine;

public class UILivesPivot : MonoBehaviour
{
    public float valueM;
    public float valueB;
    public float clampMax;
    public float clampMin;

    public Camera camera;
    private RectTransform rectTransform;

    // Use this for initialization
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        rectTransform = GetComponent<RectTransform>();
        // Example: aspect 1.5, valueM 0.2 and valueB 0.1 give 0.4, which is then clamped to
        // clampMin..clampMax.
        float pivotX = (Mathf.Clamp(camera.aspect * valueM + valueB, clampMin, clampMax));
        rectTransform.pivot = new Vector2(pivotX, 0.5f);
    }

    void Update()
    {

    }
}
