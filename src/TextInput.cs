using System;
using UnityEngine;

// Text entry through the device's on-screen keyboard. Tapping the field (or ActivateInput) opens
// the keyboard with the backend's text; the typed text goes to the backend as it changes, and
// OnReady or OnCancel tells when the keyboard closes.
public class TextInput : MonoBehaviour {
  public interface Backend {
    void SetText(string text);
    string GetText();
  }

  public event Action<string> OnReady = _ => { };
  public event Action<string> OnCancel = _ => { };

  Backend backend;
  TouchScreenKeyboard keyboard;

  public void SetBackend(Backend backend) {
    this.backend = backend;
  }

  public void ActivateInput() {
    keyboard = TouchScreenKeyboard.Open(backend.GetText(), TouchScreenKeyboardType.Default);
  }

  public void TriggerReady(string text) {
    keyboard = null;
    OnReady(text);
  }

  void OnMouseUpAsButton() {
    ActivateInput();
  }

  void Update() {
    if (keyboard == null) {
      return;
    }
    if (keyboard.wasCanceled) {
      keyboard = null;
      OnCancel(backend.GetText());
    } else if (keyboard.done) {
      TriggerReady(keyboard.text);
    } else if (keyboard.text != backend.GetText()) {
      backend.SetText(keyboard.text);
    }
  }
}
