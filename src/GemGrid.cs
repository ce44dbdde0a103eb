using UnityEngine;

public class GemGrid : MonoBehaviour
{
  // Bad but good enough since currently only one gem can be unlocked
  public GameObject GreenGemContainer;

  // Use this for initialization
  void Start()
  {
  }

  void OnEnable()
  {
    Player.GemCountChanged += UpdateGridOffset;
    CurrentGame.LevelChanged += LevelChanged;
    
    UpdateGridOffset();
  }

  void OnDisable()
  {
    Player.GemCountChanged -= UpdateGridOffset;
    CurrentGame.LevelChanged -= LevelChanged;
  }
  
  private void UpdateGridOffset()
  {
    if (Player.greenGemUnlocked && !CurrentGame.level.gemTutorial && Player.GetGemCount(Gem.Type.Green) > 0)
    {
      // Update gem container offset
      SetXoffset(-1);
      GreenGemContainer.SetActive(true);
    }
    else
    {
      SetXoffset(0);
      GreenGemContainer.SetActive(false);
    }
  }

  private void LevelChanged(Level.LevelRules rules)
  {
    UpdateGridOffset();
  }

  private void SetXoffset(float x)
  {

    Vector3 currentPos = transform.localPosition;
    currentPos.x = x;
    transform.localPosition = currentPos;
  }

  // Update is called once per frame
  void Update()
  {

  }
}
