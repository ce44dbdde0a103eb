using System;
using System.Collections.Generic;
using UnityEngine;
using Ralbevel;

public class LetterGenerator {

	private static System.Random rng = new System.Random ();
	private static WeightedList<char> allLetters;
	private static WeightedList<char> vowels;
	private static WeightedList<char> consonants;
	private static Dictionary<char, int> letterWeights;
	private static bool loaded = false;
	
	public static void SetSeed ( string seed )
	{
		rng = new System.Random( seed.GetHashCode() );
	}
	
	/// <summary>
	/// Returns the weight of a given letter. Returns 0 if the character is not a letter.
	/// </summary>
	/// <returns>The weight of the letter.</returns>
	/// <param name="letter">Letter.</param>
	public static int GetLetterWeight ( char letter )
	{
		int weight;
		
		if ( letterWeights.TryGetValue( letter, out weight ) )
		{
			return weight;
		}
		
		return 0;		
	}
	
	public enum LetterType
	{
		All,
		Consonant,
		Vowel
	}
		
	/// <summary>
	/// Generates the letter.
	/// </summary>
	/// <returns>The letter.</returns>
	public static char GenerateLetter( LetterType type = LetterType.All )
	{	
		if ( !loaded )
		{
			LoadLetters();
		}
		
	
		switch ( type )
		{
			case LetterType.Consonant:
				return consonants.GetRandomElement( rng );
			
			case LetterType.Vowel:
				return vowels.GetRandomElement( rng );
					
			case LetterType.All:
			default:
				return allLetters.GetRandomElement( rng );
		}
	}
	
	public static void LoadLetters()
	{	
		if ( loaded )
		{
			return;
		}
		
		allLetters = new WeightedList<char>();
		vowels = new WeightedList<char>();
		consonants = new WeightedList<char>();
		letterWeights = new Dictionary<char, int>();
		
		// Load the list of weighted letters from a file
		string filename = "letters_en";
		if ( Player.languageCode != string.Empty )
		{
			filename = "letters_" + Player.languageCode;
		}
		
		TextAsset file = (TextAsset)Resources.Load( filename );
	
		// Split the input into lines
		string[] lines = file.text.Split( '\n' );
		
		// Iterate over the lines to bulid the list with the correct weights
		foreach ( string line in lines )
		{
			string[] contents = line.Split( ',' );
				
			if ( contents.Length >= 2 )
			{
				char key = contents[0][0];
				int weight = System.Convert.ToInt32( contents[1] );
				
				bool isVowel = (contents.Length == 3 && contents[2] == "v" );

				allLetters.Add( weight, key );
				
				if ( isVowel )
				{
					vowels.Add( weight, key );
				}
				else
				{
					consonants.Add( weight, key );
				}
				
				letterWeights.Add( key, weight );
			}

		}
		
		loaded = true;
	}
}
