/*
 * Drives one gem slot of a given type. Pressing its hit box picks the gem up as
 * CurrentGame.currentSpecial, which lets only one gem be carried at a time. The model then follows
 * the touch each frame, and releasing over a letter that accepts a gem makes that letter special,
 * spends one gem and counts the use. With no gems and no infinite supply, a press opens the shop
 * popup instead. Player and CurrentGame events keep the count, faded model and visibility in step
 * with stock, tutorial state and level rules.
 */
using System;
using UnityEngine;

public class Gem : MonoBehaviour
{
  public enum Type { Purple, Blue, Pink, Green, Yellow }

  public Type gemType = Type.Blue;
  public GameObject modelContainer;
  public MeshRenderer gemModel;
  public MeshRenderer gemModelFaded;
  public Button hitBox;
  public Camera mainCamera;
  public LetterSpawner letterSpawner;
  public ShopMenu shopMenu;
  public Special effect;
  public MenuText countText;
  public MenuText dollarIconText;
  
  public EffectSpawner gemClickEffectSpawner;
  public EffectSpawner gemDragEffectSpawner;
  private ParticleSystem gemClickEffect;
  private ParticleSystem gemDragEffect;

  private bool moving;
  private bool buyMode;

  Vector3 moveScale = new Vector3(1f, 1f, 1f);
  Vector3 idleScale = new Vector3(1.2f, 1.2f, 1.2f);
  Vector3 startPosition = new Vector3();

  /// <summary>
  /// Children of the model go on moveLayer while dragged and back on idleLayer afterwards;
  /// touchLayer is the layer mask for the raycast in Move.
  /// </summary>
  int idleLayer = 11;
  int moveLayer = 12;
  int touchLayer = 8192;

  // Use this for initialization
  void Start()
  {
    // The model's start position is recorded here so ResetPosition can put it back after each
    // drag.
    if (hitBox != null && modelContainer != null)
    {
      hitBox.pressed += StartMove;
      hitBox.released += Use;
      hitBox.soundAtPress = false;
      startPosition = modelContainer.transform.localPosition;
    }
    if (gemClickEffectSpawner != null)
    {
      gemClickEffect = gemClickEffectSpawner.Spawn();
    }
    if (gemDragEffectSpawner != null)
    {
      gemDragEffect = gemDragEffectSpawner.Spawn();
    }
    
    Player.GemCountChanged += UpdateGemCount;
    UpdateGemCount();

    CurrentGame.GemTutorialStateChanged += UpdateGemCount;
    
    // Later level changes arrive through SetGemState; the level already loaded, if any, is applied
    // at once.
    CurrentGame.LevelChanged += SetGemState;
    if (CurrentGame.level != null)
    {
      if (CurrentGame.level.hasGems)
      {
        Show();
      }
      else
      {
        Hide();
      }
    }
  }

  void OnDestroy()
  {
    Player.GemCountChanged -= UpdateGemCount;
    CurrentGame.GemTutorialStateChanged -= UpdateGemCount;
    CurrentGame.LevelChanged -= SetGemState;
  }

  private void SetGemState(Level.LevelRules rules)
  {
    if (rules.hasGems)
    {
      Show();
    }
    else
    {
      Hide();
    }
  }

  private void Hide()
  {
    SetEnabled(false);
    gameObject.SetActive(false);
  }

  private void Show()
  {
    SetEnabled(true);
    gameObject.SetActive(true);
  }

  private void SetEnabled(bool enabled)
  {
    hitBox.gameObject.SetActive(enabled);
    modelContainer.gameObject.SetActive(enabled);
    dollarIconText.gameObject.SetActive(enabled);
    countText.gameObject.SetActive(enabled);
  }

  private void StartMove()
  {
    // Ignored while the game is disabled or paused, or while some special is already being
    // carried.
    if (!CurrentGame.disabled && !CurrentGame.paused)
    {
      if (CurrentGame.currentSpecial == Special.None)
      {
        if (Player.GetGemCount(gemType) > 0 || CurrentGame.HasInfiniteGems())
        {
          modelContainer.transform.localScale = moveScale;
          Move();
          moving = true;
          
          TriggerClickEffect();
          StartDragEffect();
          AudioManager.instance.PlayGemSelect();

          CurrentGame.currentSpecial = this.effect;
          
          foreach(Transform child in modelContainer.transform)
          {
            child.gameObject.layer = moveLayer;
          }
        }
        else
        {
          ViewManager.instance.ShowPopup(shopMenu);
        }
      }
    }
  }

  private void Use()
  {
    // Acts only when StartMove actually picked the gem up; a release after a press that opened the
    // shop does nothing.
    if (Player.GetGemCount(gemType) > 0 || CurrentGame.HasInfiniteGems())
    {
      if (moving && !CurrentGame.paused)
      {
        TryUseGem();
      }
    }
  }

  private void TryUseGem()
  {
    // When the current letter is null or refuses the gem, nothing is spent and the gem just goes
    // back to its slot.
    LetterButton currentTile = CurrentGame.currentLetter;
    // If there's a letter available to use a gem on and the gem is able to be used, do it
    if (currentTile != null && currentTile.CanUseGem())
    {
      if (!CurrentGame.level.tutorial)
      {
        PlayerStatsFacade.instance.ForEachGameStats(stats => stats.gemsUsed.Increment());
      }

      AudioManager.instance.PlayGemUse();
      letterSpawner.LetterWithSpecial(currentTile.x, currentTile.y);

      // With infinite gems the stock is untouched, though the per-game counter below is still
      // incremented.
      if (CurrentGame.HasInfiniteGems() == false)
        Player.RemoveGem(gemType);

      // Guards the switch below, where a sixth enum value would otherwise go uncounted without
      // notice.
      if (Enum.GetValues(typeof(Type)).Length != 5)
      {
        Debug.LogError("Gem.Type enum changed but Gem.TryUseGem not updated.");
      }

      switch (gemType)
      {
        case Type.Pink: CurrentGame.gemUseCounters.vowelsUsed++; break;
        case Type.Blue: CurrentGame.gemUseCounters.consonantsUsed++; break;
        case Type.Purple: CurrentGame.gemUseCounters.jokersUsed++; break;
        case Type.Yellow: CurrentGame.gemUseCounters.rowbombsUsed++; break;
        case Type.Green: CurrentGame.gemUseCounters.wordFindersUsed++; break;
      }
    }
    
    // This reset runs whether or not a gem was used, returning the model to its slot, idle scale
    // and idle layer and clearing currentSpecial.
    modelContainer.transform.localScale = idleScale;
    ResetPosition();
    moving = false;
    EndDragEffect();

    foreach(Transform child in modelContainer.transform)
    {
      child.gameObject.layer = idleLayer;
    }
  }

  private void Move()
  {
    TouchEvent touchEvent = InputManager.instance.CurrentTouch();
    RaycastHit hit;
    Ray ray = mainCamera.ScreenPointToRay(touchEvent.position);

    // The ray reaches 100 units; on a miss the model stays where it was last frame, on a hit it is
    // placed at the hit point and then moved half a unit down in its own space.
    bool didHit = Physics.Raycast(ray, out hit, 100, touchLayer);
    if (didHit)
    {
      modelContainer.transform.position = hit.point;
      modelContainer.transform.Translate(Vector3.down * .5f);
    }
  }

  private void ResetPosition()
  {
    modelContainer.transform.localPosition = startPosition;
    CurrentGame.currentSpecial = Special.None;
  }

  public void UpdateGemCount()
  {
    int gemCount = Player.GetGemCount(gemType);

    Rotater rotatingEffect = gemModel.GetComponent<Rotater>();

    // Empty and not infinite shows the faded model and the dollar icon and stops the rotation;
    // otherwise the live model shows, with the count hidden when gems are infinite.
    if (gemCount < 1 && !CurrentGame.HasInfiniteGems())
    {
      gemModelFaded.enabled = true;
      gemModel.enabled = false;
      if (rotatingEffect)
        rotatingEffect.enabled = false;
      dollarIconText.GetComponent<MeshRenderer>().enabled = true;
      countText.GetComponent<MeshRenderer>().enabled = false;
    }
    else
    {
      gemModelFaded.enabled = false;
      gemModel.enabled = true;
      if (rotatingEffect)
        rotatingEffect.enabled = true;

      dollarIconText.GetComponent<MeshRenderer>().enabled = false;
      countText.SetText(gemCount.ToString());
      countText.GetComponent<MeshRenderer>().enabled = !CurrentGame.HasInfiniteGems();
    }
  }

  // Update is called once per frame
  void Update()
  {
    if (moving && !CurrentGame.disabled)
    {
      Move();
    }

    if(buyMode)
    {
      TouchEvent touchEvent = InputManager.instance.CurrentTouch();
      if(touchEvent.phase == TouchEvent.Phase.Ended && moving)
      {
        ResetPosition();
      }
    }

    // A gem still in hand when the round ends is dropped through TryUseGem, so it can still land
    // on the current letter or return.
    if (moving && CurrentGame.disabled)
    {
      Debug.Log("Gem use forced! The round is over.");
      TryUseGem();
    }
  }

  private void TriggerClickEffect()
  {
    if (gemClickEffect != null)
    {
      gemClickEffect.Play();
    }
  }

  private void StartDragEffect()
  {
    if (gemDragEffect != null)
    {
      if (!(gemDragEffect.isPlaying))
      {
        gemDragEffect.Play();
      }
      
      // Emission is switched off rather than the system stopped, so particles already emitted
      // finish their lifetime after EndDragEffect.
      ParticleSystem.EmissionModule emission = gemDragEffect.emission;
      emission.enabled = true;
    }
  }

  private void EndDragEffect()
  {
    if (gemDragEffect != null)
    {
      ParticleSystem.EmissionModule emission = gemDragEffect.emission;
      emission.enabled = false;
    }
  }
}
