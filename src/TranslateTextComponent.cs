/*
 * On Awake, replaces the sibling Text's content with its translation in upper case.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslateTextComponent : MonoBehaviour {

	void Awake () {
		GetComponent<Text>().text = Translate.instance.TranslateText(GetComponent<Text>().text).ToUpper();
	}
	
	void Start () {
	}
	
	void Update () {
	}
}
