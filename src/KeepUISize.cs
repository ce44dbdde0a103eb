/*
 * Sizes a square UI element each frame from the camera aspect clamped to 0.3–1, as aspect × valueM
 * + valueB; aspect 0.5, valueM 200 and valueB 50 give 150.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeepUISize : MonoBehaviour
{
  public float valueM; // slope
  public float valueB; // intercept
  public Camera camera;
  RectTransform rt;
  public float aspect;

  void Start()
  {
    rt = GetComponent<RectTransform>();
  }

  void OnEnable()
  {
        
  }

  void Update()
  {
    float eqOutput = Mathf.Clamp(camera.aspect, .3f, 1f) * valueM + valueB;
    SetSize(eqOutput);

    aspect = camera.aspect;
  }

  void SetSize(float value)
  {
    rt.sizeDelta = new Vector2(value, value);
  }
}
