using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class NameChanger : MonoBehaviour, TextInput.Backend {
  public MenuText nameText;
  public TextInput textInput;
  public MenuText statusText;

  public bool FocusOnEnable = false;

  public Button nameOKButton;

  public event Action onNameChangeCompleted = () => { };

  public static bool nextOkClickWillCompleteNameChange = true;

  static Action we;

  bool nameAcceptedByBackend = true;

  void Awake() {
    textInput.SetBackend(this);
  }

  void Start() {
    textInput.OnReady += TryNewName;
    textInput.OnCancel += _ => CancelName();
    nameOKButton.clicked += OkClicked;
  }

  void TextInput.Backend.SetText(string text) {
    nameText.SetText(text);
    nextOkClickWillCompleteNameChange = false;
  }

  string TextInput.Backend.GetText() {
    return nameText.GetText();
  }

  void OnEnable() {
    nameAcceptedByBackend = true;

    RefreshText();
    if (FocusOnEnable) {
      textInput.ActivateInput();
    }
  }

  void OnDisable() {
    if (!nameAcceptedByBackend) {
      // Imagine the following scenario:
      // 1. Player gets a new installation, and types in an amazing new name.
      // 2. We let the player use that new name in-game.
      // 3. At this point, the player closes the app before the name came back from backend.
      // 4. The name comes back from backend (something collided, or the name was deemed inappropriate, etc).
      // 5. The backend name is not set to the new name chosen by the player, so we miss the update.
      // 6. The player opens the app again.
      // Fix: Detect that the name was never accepted by backend, and sync with backend again on app start.

      // Note: This still doesn't work perfectly, since account auth might not have finished yet.
      //       The name sync will still be bad after this point.
      //       This should never happen again, however, so I'd consider that an acceptable risk.

      Player.StartSyncWithServer();
    }
  }

  void OkClicked() {
    if (!nextOkClickWillCompleteNameChange) {
      textInput.TriggerReady(nameText.GetText());
      nextOkClickWillCompleteNameChange = true;
    } else {
      AcceptName(nameText.GetText());

      onNameChangeCompleted();
    }
  }

  void RefreshText() {
    const string defaultNamePattern = @"^player[0-9]+$";

    string displayName;

    if (Regex.IsMatch(Player.name.ToLower(), defaultNamePattern)) {
      // We don't really want to keep the old sequential default names, but we don't want to wipe them on the server
      // until the namecode project gets in. Pretend that we always had the new behavior.
      Debug.Log("Hackily hiding old default name " + Player.name + " in name prompt");
      displayName = string.Empty;
    } else {
      displayName = Player.name;
    }

    nameText.SetText(displayName);
    statusText.SetText(string.Empty);
  }

  void TryNewName(string newName) {
    statusText.SetText(string.Empty);
    nameText.SetText(newName);

    var localValidationResult = Player.nameService.ValidateNameLocally(newName);
    if (newName != string.Empty) {
      SetNameStatus(localValidationResult, newName, localValidation: true);

      Player.nameService.SetName(newName)
        .LogAndRethrowException("saving new name on the server")
        .WhenComplete(nameStatus => SetNameStatus(nameStatus, newName, localValidation: false),
                      e => {
                        Debug.LogWarning("Failed to save new name to backend: " + e);
                        SetNameStatus(Backend.NameStatus.OK, newName, localValidation: true);
                      });
    } else {
      CancelName();
    }
  }

  void AcceptName(string newName) {
    nameText.SetText(newName);
    Player.nameService.SetName(newName);
  }

  void CancelName() {
    nameText.SetText(Player.name);
    nextOkClickWillCompleteNameChange = true;
  }

  void SetNameStatus(Backend.NameStatus nameStatus,
                     string newName,
                     bool localValidation) {
    nameAcceptedByBackend = false;
    if (nameStatus == Backend.NameStatus.OK) {
      AcceptName(newName);
      nameAcceptedByBackend = !localValidation;
      nextOkClickWillCompleteNameChange = true;
      if (localValidation) {
        statusText.SetText("%game_saving_new_name%");
      } else {
        statusText.SetText("%game_namesaved%");
      }
    } else if (nameStatus == Backend.NameStatus.InUse) {
      statusText.SetText("%game_nameinuse%");
    } else if (nameStatus == Backend.NameStatus.TooLong) {
      statusText.SetText("%game_nametoolong%");
    } else {
      statusText.SetText("%game_nameerror%");
    }
  }
}
