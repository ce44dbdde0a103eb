/*
 * Sets the TextMesh font size once, at start, from the first setting whose code matches the
 * player's language. If no setting matches, the size is left unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class LanguageSpecificFontSize : MonoBehaviour {
	
	[System.Serializable]
	public struct Setting {
		[SerializeField]
		public string languageCode;
		[SerializeField]
		public int fontSize;
	}
	
	public Setting[] settings;

	// Use this for initialization
	void Start () {
		foreach(Setting setting in settings) {
			if(setting.languageCode == Player.languageCode) {
				GetComponent<TextMesh>().fontSize = setting.fontSize;
				break;
			}
		}
	}
}
