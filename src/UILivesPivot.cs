using UnityEngine;

public class UILivesPivot : MonoBehaviour
{
    public float valueM;
    public float valueB;
    public float clampMax;
    public float clampMin;

    public Camera camera;
    private RectTransform r;

    // Use this for initialization
    void Start()
    {
        r = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        r = GetComponent<RectTransform>();
        float pivotX = (Mathf.Clamp(camera.aspect * valueM + valueB, clampMin, clampMax));
        r.pivot = new Vector2(pivotX, 0.5f);
    }

    void Update()
    {

    }
}
