/*
 * Holds the grey and red images whose fill amounts and colors draw one heart.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeartGUI : MonoBehaviour
{
  public Image heartGrey;
  public Image heartRed;

  void Start()
  {

  }

  void Update()
  {

  }
}
