/*
 * Drives the matchmaking animation and status line. The connecting text and animation show until
 * matchmaking starts, then the matching animation takes over. Two labels cycle random names from a
 * newline-separated text resource. Each update event moves the last picked name into one label and
 * picks a different name for the other.
 */
using System;
using UnityEngine;

public class MatchingAnimationHandler : MonoBehaviour {
  const String textConnecting = "%mp_connecting%";
  const String textMatching = "%mp_matching%";
  Animator anim;
  string[] dummyNames;
  String prevName = String.Empty;
  public MenuText dummyOne;
  public MenuText dummyTwo;
  public MenuText desc;

  void Start() {
    var asset = Resources.Load("dummyMatchNames") as TextAsset;
    dummyNames = asset.text.Trim().Split('\n');

    dummyOne.SetText(String.Empty);
    dummyTwo.SetText(String.Empty);
    anim = GetComponent<Animator>();
  }
  public void SetToConnecting() {
    prevName = String.Empty;
    Multiplayer.instance.onMatchmakingStarted -= SearchingGame; // once, however often it is shown
    Multiplayer.instance.onMatchmakingStarted += SearchingGame;
    // MultiplayerMenu calls this from its own Awake, which can run before this Start.
    if (anim == null) {
      anim = GetComponent<Animator>();
    }
    if (Multiplayer.instance.isMatchmaking) {
      SearchingGame();
    } else {
      desc.SetText(textConnecting);
      anim.Play("matching_connecting", 0);
    }
  }

  public void SetTitleTextToConnect() {
    desc.SetText(textConnecting);
  }

  public void SearchingGame() {
    desc.SetText(textMatching);
    anim.Play("matching", 0);
  }

  string RandomNameFromList(string compare) {
    var candidate = dummyNames[UnityEngine.Random.Range(0, dummyNames.Length)];
    // Rerolls until the pick differs from the other label's name, then stores it for the next
    // event.
    while (compare.Equals(candidate)) {
      candidate = dummyNames[UnityEngine.Random.Range(0, dummyNames.Length)];
    }
    prevName = candidate;
    return candidate;
  }

  public void NameUpdateEventOne() {
    dummyOne.SetText(prevName);
    dummyTwo.SetText(RandomNameFromList(dummyOne.GetText()));
  }
  public void NameUpdateEventTwo() {
    dummyTwo.SetText(prevName);
    dummyOne.SetText(RandomNameFromList(dummyTwo.GetText()));
  }
}
