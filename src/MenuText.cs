/*
 * Wraps a TextMesh label. The text given, or present at start, is translated unless noTranslate is
 * set. It is then upper-cased, literal "\n" sequences become line breaks, and a space can be added
 * after each character. GetText returns the text last given, not the processed text that is
 * displayed. A white starting colour is swapped for the standard text colour.
 */
using System;
using UnityEngine;

public class MenuText : MonoBehaviour {
  private static System.Collections.Generic.Dictionary<string, Material> fixedMaterials =
    new System.Collections.Generic.Dictionary<string, Material>();
  public bool spacing = false;
  /// <summary>
  /// Stops the same text from being processed twice. SetText clears it so each new text is
  /// processed once.
  /// </summary>
  private bool fixedText;
  public bool fixAspect;
  public bool noTranslate;
  private TextMesh textMesh;
  private string originalText = string.Empty;

  private void Awake() {
    textMesh = gameObject.GetComponent<TextMesh>();
    originalText = textMesh.text;
    if (fixAspect && GetComponent<AspectFix>() == null) {
      gameObject.AddComponent<AspectFix>();
    }

    if (textMesh.color == Color.white) {
      textMesh.color = ColorService.GetStandardTextColor();
    }
  }

  private void Start() {
    FixText();
  }

  public void SetColor(Color color) {
    textMesh.color = color;
  }
  public Color GetColor() {
    return textMesh.color;
  }

  public void SetText(string newText) {
    // Other components can call this from their Awake, before this one has run.
    if (textMesh == null) {
      textMesh = gameObject.GetComponent<TextMesh>();
    }
    originalText = newText;
    textMesh.text = newText;
    fixedText = false;
    FixText();
  }

  public string GetText() {
    return originalText;
  }

  void FixText() {
    if (textMesh != null && !fixedText) {
      if (!noTranslate) {
        textMesh.text = Translate.instance.TranslateText(textMesh.text).ToUpper();
      } else {
        textMesh.text = textMesh.text.ToUpper();
      }
      textMesh.text = textMesh.text.Replace("\\n", "\n");
      textMesh.text = textMesh.text.Replace("\\N", "\n");
      // For example, "AB\nC" becomes "A B \nC ".
      if (spacing) {
        String newText = String.Empty;
        for (int i = 0; i < textMesh.text.Length; i++) {
          if (textMesh.text[i] != '\n') {
            newText = newText + textMesh.text[i] + " ";
          } else {
            newText += textMesh.text[i];
          }
        }
        textMesh.text = newText;
      }

      fixedText = true;
    }
  }

  void FixMaterial() {
    if (textMesh != null) {
      // Materials are shared per font name across all instances. Each is copied once from the
      // first renderer seen with that font.
      if (!fixedMaterials.ContainsKey(textMesh.font.name)) {
        var material = new Material(textMesh.GetComponent<Renderer>().material);
        var shader = Shader.Find("Custom/3D Text");
        if (shader != null) {
          material.shader = shader;
          fixedMaterials.Add(textMesh.font.name, material);
        } else {
          Debug.LogError("Couldn't find shader for 3D text");
          return;
        }
      }
      textMesh.GetComponent<Renderer>().material = fixedMaterials[textMesh.font.name];
    }
  }
}
