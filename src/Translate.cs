/*
 * Lazily created singleton that loads the "translations" CSV resource once and keeps one column of
 * it, chosen by the player's language code, in a dictionary keyed "%key%" in lower case.
 * TranslateText first swaps each "%key%" token in a text for its translation. It then fills
 * positional "%1%", "%2%" placeholders from its arguments.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

public class Translate {
	
	static Translate s_Instance = null;
	bool loaded = false;
    const string nullPlaceholder = "";
	
	public static Translate instance{
		get{
			if (s_Instance == null){
				s_Instance = new Translate();
			}
			return s_Instance;
		}
	}
	
	Dictionary<string,string> translations = new Dictionary<string,string>();
	
	public void LoadTranslations(){

		// After the first load, later calls reuse the dictionary, so the resource is read once per
		// run.
		if (loaded) { 
			return;
		}

		translations.Clear();
		
		TextAsset  text = Resources.Load<TextAsset>("translations"); //load from csv file
		string[] lines = text.text.Split("\n".ToCharArray()); //split file into lines

		bool first = true;
		int languageIndex = 0;
		
	    Debug.Log("Player language code is : "+Player.languageCode);
				

		foreach (string line in lines) {
			//csv split with regex, there's probably a better way to do this
			string csvRegex = "\".+?\"|(?:(?!,).)+";
			MatchCollection matches = Regex.Matches(line, csvRegex);
			List<string> lineItems = new List<string>(matches.Count);
			foreach (object match in matches) {
				// Strips surrounding quote marks, and commas inside a quoted field stay part of
				// the value.
				lineItems.Add(match.ToString().Trim(new char[]{'"'}));
			}
			
			//add all translations to a dictionary
			if (first) {
				first = false;
                for(int i = 0; i < lineItems.Count; i++) {
				    if(lineItems[i].Trim() == Player.languageCode) {
				        // Keeps the column one past the header cell equal to the language code. If
				        // no cell matches, languageIndex stays 0, and each key's own column is
				        // used as its value.
				        languageIndex = i + 1;
				    }
                }
			} else {
				// Rows with too few cells to reach the chosen column are skipped.
				if (lineItems.Count > languageIndex) {
					// Keys are wrapped and lowercased, so a row "Play" is stored as "%play%". The
					// first row with a key wins, and later duplicates are only logged.
					if (translations.ContainsKey("%" + lineItems[0].ToLower() + "%")) {
						Debug.LogWarning("duplicate key in translations: " + lineItems[0]);
					} else {
						translations.Add("%" + lineItems[0].ToLower() + "%", lineItems[languageIndex]);
					}
				}
			}
		}
		
		loaded = true;
	}

	
	public string TranslateText(string text, params object[] variables) {
		if (!loaded) {
			LoadTranslations ();
		}

		int translationCount = 0;
		
		//build up our translated sentence by words
		// This will attempt at substituting each word in a multi-word phrase for translations available in the csv translation.  
    
		string spacedText = text.Replace('\n', ' ').Replace(':',' '); 
		// Newlines and colons become spaces only in this split copy, so "%play%:" still yields the
		// token "%play%", while replacements are made on the untouched text.
		string[] words = spacedText.Split(' '); 

		foreach (string word in words) {
			
			string lower = word.ToLower();
			
			// The lookup is case-insensitive, so "%PLAY%" finds "%play%". Replace then changes
			// every occurrence of the word exactly as written.
			if (translations.ContainsKey(lower)) {
				translationCount++;
				text = text.Replace(word, translations[lower]);
			} else {
				// A %-wrapped token with no translation is swapped for nullPlaceholder and logged.
				if (word.Length > 0 && word[0] == '%' && word[word.Length-1] == '%') {

					text = text.Replace(word, nullPlaceholder);
					Debug.LogError("MISSING TRANSLATION: " + word);

				} else if (word.Contains("_")) {
					Debug.LogError("POSSIBLE MISSED CONVERSION: " + word);
				}
			}
		}
		
		// Runs after the word pass: variables[0] fills "%1%", variables[1] fills "%2%", and a null
		// argument is logged and replaced by nullPlaceholder.
		for (int i = 0; i < variables.Length; i++) {
            string replacer;
			if (variables[i] != null) {
	            replacer = variables[i].ToString();
			} else {
				Debug.LogError ("Translation '" + text + "' parameter %" + (i + 1) + "% was null!");
	            replacer = nullPlaceholder;
			}
			text = text.Replace ("%" + (i + 1) + "%", replacer);
			translationCount++;
		}
		
		return text;
	}
}
