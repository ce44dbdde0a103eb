/*
 * Produces the array of LevelRules the game plays. It parses them from the levels in the current
 * backend game config, or, when those are absent or any of them fails, from a shipped per-language
 * text resource with one level per line. ParseLevel turns one semicolon-separated name:value
 * string into a LevelRules with its 56 preset blocks, objective, fruit, limits and tutorial flags.
 * DeleteLegacyLevelData separately removes level caches left in PlayerPrefs and in persistent
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;

using static Level;

public static class LevelLoader
{
	// Should be called after server config has been changed and parsed.
	public static void DeleteLegacyLevelData()
	{
		// Delete level configs from old downloader
		if (PlayerPrefs.HasKey("level_count"))
		{
			// Removes the keys level_data_0 through level_data_(count-1), then the count key
			// itself, and Save writes the change to storage.
			int level_count = PlayerPrefs.GetInt("level_count");
			
			for (int i = 0; i < level_count; ++i)
				PlayerPrefs.DeleteKey("level_data_" + i);
			
			PlayerPrefs.DeleteKey("level_count");
			PlayerPrefs.Save();
		}
		
		// Delete level configs from newer downloaders
		var languages = new[] {"en", "fi", "es", "pt"};
		
		foreach (var language in languages)
		{
			// Only these four language codes are checked; cache files for any other language are
			// left in place.
			var levelPath = Application.persistentDataPath + "/downloaded_levels_" + language + ".txt";
			if (File.Exists(levelPath))
				File.Delete(levelPath);
		}
	}
	
	// Should only be called after server config has been changed and parsed.
	public static LevelRules[] LoadFromCurrentConfig()
	{
		var config = GameConfigFromBackend.current;
		try
		{
			if (config.levels != null && config.levels.Length > 0)
			{
				var levels = config.levels.Select(ParseLevel);
				// Select is lazy, so ParseLevel actually runs inside ToArray. That keeps every
				// parse exception inside this try. One bad level therefore discards all server
				// levels, and the shipped set is used instead.
				return levels.ToArray();
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
		
		// Do not use late-bound downloaded levels if there's an issue
		return LoadShippedLevels();
	}
	
	private static LevelRules[] LoadShippedLevels()
	{
		Debug.Log("Loading levels from resource file");
		
		// The file is chosen by the player's language code. A missing resource throws here, and
		// LoadFromCurrentConfig does not catch it because its fallback call is outside the try.
		var levelFile = (TextAsset)Resources.Load("levels_" + Player.languageCode);
		           
		if (levelFile != null)
			return LoadLevelsFromText(levelFile.text);

		throw new System.Exception("Couldn't find resource file for shipped levels for language " + Player.languageCode);
	}
	
	private static LevelRules[] LoadLevelsFromText(string text)
	{
		// Every line is parsed, including empty ones, and ParseLevel throws on an empty string.
		// The resource therefore must not end with a newline or contain blank lines.
		var levelData = text.Split(new[] { '\n' });
		var levels = new LevelRules[levelData.Length];
		
		for (int i = 0; i < levels.Length; i++)
			levels[i] = ParseLevel(levelData[i]);

		return levels;
	}
	
	/// <summary>
	/// The expected input looks like ver:1;n:Name;d:&lt;112 chars&gt;;tut:. Each pair needs a
	/// colon, even for flags, and a trailing semicolon simply ends the loop.
	/// </summary>
	public static LevelRules ParseLevel(string leveldata)
	{
		// Strip away the carriage return that gets injected into the file
		// at least under OSX when using \n.
		leveldata = leveldata.TrimEnd(new [] { '\r' });

		if (string.IsNullOrEmpty(leveldata) || leveldata == "#N/A")
			throw new System.Exception("leveldata not valid");

		// Read values
		uint levelformat = 0;
		string levelname = string.Empty;
		string description = string.Empty;
		string backgroundText = string.Empty;
		uint timelimit = 0;
		uint wordlimit = 0;
		string letterstoclear = string.Empty;
		uint scoregoal = 0;
		uint diamondDropRate = 0;
		uint frozenDropRate = 0;
		float letterSpawnTime = 5;
		string blockdata = string.Empty;
		string fruit = string.Empty;
		bool tutorial = false;
		bool partOfInitialTutorialSequence = false;
		bool skipObjectiveScreen = false;
		bool gemTutorial = false;
		bool drawTutorial = false;
		bool dragTutorial = false;
		bool noGems = false;
		bool multiplayerTutorial = false;
		bool remainingMovesTutorial = false;
		List<string> allowedWords = null;
		var ghostBlocks = new List<int>();
		
		int index = 0;
		while (index < leveldata.Length)
		{
			int semicolon;
			// When no further semicolon follows, the last pair runs to the end of the string.
			if (((semicolon = leveldata.IndexOf(";", index))<0) || (semicolon - index)<0)
			{
				semicolon = leveldata.Length;
			}
			string nameValuePair = leveldata.Substring(index, semicolon - index);
			
			int colon;
			int nvpLength = nameValuePair.Length;
			// An empty pair, such as one made by two adjacent semicolons, has no colon and throws
			// here.
			if (((colon = nameValuePair.IndexOf(":"))<0) || (nvpLength-(colon+1))<0)
			{
				throw new System.Exception("invalid level data (Couldn't find ':' before ';')");
			}
			string name = nameValuePair.Substring(0, colon);
			// Only the first colon splits name from value, so a value may contain further colons
			// or be empty. Names not matched below are ignored.
			string value = nameValuePair.Substring(colon + 1, nameValuePair.Length-(colon + 1));
			
			// Store read values
			if (name == "ver")
			{
				levelformat = uint.Parse(value);
			}
			else if (name == "n")
			{
				levelname = value;
			}
			else if (name == "tl")
			{
				// A trailing s is allowed, so tl:90s gives 90.
				timelimit = uint.Parse(value.TrimEnd(new [] {'s'}));
			}
			else if (name == "sg")
			{
				scoregoal = uint.Parse(value);
			}
			else if (name == "ca")
			{
				letterstoclear = value;
			}
			else if (name == "wl")
			{
				wordlimit = uint.Parse(value);
			}
			else if (name == "d")
			{
				blockdata = value;
			}
			else if (name == "dr")
			{
				diamondDropRate = uint.Parse(value);
			}
			else if (name == "fr")
			{
				frozenDropRate = uint.Parse(value);
			}
			else if (name == "de")
			{
				description = value;
			}
			else if (name == "bgtext")
			{
				backgroundText = value;
			}
			else if (name == "f")
			{
				// The value is lowercased, so fruit names match regardless of case.
				fruit = value.ToLower();
			}
			else if (name == "tut")
			{
				// Flags like this are set by the name alone, and their value is never read.
				tutorial = true;
			}
			else if (name == "tutseq")
			{
				partOfInitialTutorialSequence = true;
			}
			else if (name == "skipobj")
			{
				skipObjectiveScreen = true;
			}
			else if (name == "gtut")
			{
				gemTutorial = true;
			}
			else if (name == "dtut")
			{
				drawTutorial = true;
			}
			else if (name == "dgtut")
			{
				dragTutorial = true;
			}
			else if (name == "bdr")
			{
				// This overrides the default spawn time of 5.
				letterSpawnTime = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			else if (name == "ngem")
			{
				noGems = true;
			}
			else if (name == "mptut")
			{
				multiplayerTutorial = true;
			}
			else if (name == "mvtut")
			{
				remainingMovesTutorial = true;
			}
			else if (name == "aw")
			{
				allowedWords = new List<string>();
				// The list is split on commas with no trimming, so spaces stay part of the words.
				allowedWords.AddRange(value.Split(','));
			}
			else if (name == "ghost")
			{
				// A later ghost entry replaces an earlier one. Its values are block positions from
				// 0 to 55 in the grid below.
				ghostBlocks.Clear();
				ghostBlocks.AddRange(value.Split(',').Select(x => int.Parse(x)));
			}
			
			// Move forward in the string
			index = semicolon + 1;
		}
		
		// Check for things missing
		if (levelformat > Constants.levelFormatVersion)
		{
			// A missing ver leaves 0, which always passes this check.
			throw new System.Exception("level format is not supported (" + levelformat + " > " + Constants.levelFormatVersion + ")");
		}
		// The d value must hold exactly 56 blocks of two characters each.
		if (blockdata.Length != 112)
		{
			throw new System.Exception("wrong amount of blockdata: " + blockdata.Length + " expected 112 level name is: " + levelname);
		}
		// Done checking
		
		bool foundDiamonds = false;
		int diamondsToSpawnCounter = 0;
		var blocks = new List<PresetBlock>();
		List<Point> tutorialBlocks = null;
		// Blocks run row by row, 7 per row, so 56 blocks fill 8 rows.
		for (int i = 0; i < 56; i++)
		{
			string block = blockdata.Substring(i * 2, 2);
			var blockInfo = new PresetBlock();

			// The first character selects the block type. The second is stored as the block's
			// letter for every type, and an unrecognized first character keeps PresetBlock's
			// default type.
			char typeCode = block[0];
			char letter = block[1];
			
			if (typeCode == 'N')
			{
				blockInfo.blockType = PresetBlock.BlockType.Normal;
			}
			else if (typeCode == '.')
			{
				blockInfo.blockType = PresetBlock.BlockType.Empty;
			}
			else if (typeCode == 'D')
			{
				blockInfo.blockType = PresetBlock.BlockType.Diamond;
				foundDiamonds = true;
				diamondsToSpawnCounter++;
			}
			else if (typeCode == 'F')
			{
				blockInfo.blockType = PresetBlock.BlockType.Frozen;
			}
			else if (typeCode == 'E')
			{
				blockInfo.blockType = PresetBlock.BlockType.Hidden;
			}
			else if (typeCode == 'R')
			{
				blockInfo.blockType = PresetBlock.BlockType.Reusable;
			}
			else if (char.IsDigit(typeCode))
			{
				// A digit marks a tutorial step number. The block is a ghost if its position is
				// listed under ghost, and normal otherwise.
				if (ghostBlocks.Contains(i))
				{
					blockInfo.blockType = PresetBlock.BlockType.Ghost;
				}
				else
				{
					blockInfo.blockType = PresetBlock.BlockType.Normal;
				}

				if (tutorialBlocks == null)
					tutorialBlocks = new List<Point>();

				// Missing slots are padded with (-1,-1) so that slot step-1 exists. For example, if
				// the first digit seen is 3, three placeholders are added and the third one is
				// filled.
				var step = int.Parse(typeCode.ToString());
				for (int j = 0; j < step; j++)
				{
					if (j >= tutorialBlocks.Count)
					{
						tutorialBlocks.Add(new Point(-1,-1));
					}
				}

				tutorialBlocks[step - 1].x = i % 7;
				// y counts rows upward from the bottom, with the top row at 7. For i=15, x is 1
				// and (1-15)/7 is -2, so y is 5. For i=55, x is 6 and y is 0.
				tutorialBlocks[step - 1].y = ((tutorialBlocks[step - 1].x - i) / 7) + 7;
			}
			
			blockInfo.letter = letter.ToString();
			blocks.Add(blockInfo);
		}

		// Create level object
		var level = new Level.LevelRules();

		level.name = levelname;

		// The objective is chosen by precedence: any diamond block wins, then a nonzero score
		// goal, then letters to clear. With none of these, the level gets a score goal of 10000.
		if (foundDiamonds)
		{
			level.objective = Objective.ButtonAtStart;
		}
		else if (scoregoal != 0)
		{
			level.objective = Objective.Score;
			level.scoreGoal = (int)scoregoal;
		}
		else if (letterstoclear != string.Empty)
		{
			level.objective = Objective.ClearSameLetter;
			level.lettersToClear = letterstoclear.ToUpper();
		}
		else
		{
			level.objective = Objective.Score;
			level.scoreGoal = 10000;
		}

		if (fruit == "apple")
			level.fruit = Fruit.Apple;
		else if (fruit == "banana")
			level.fruit = Fruit.Banana;
		else if (fruit == "eggplant")
			level.fruit = Fruit.Eggplant;
		else if (fruit == "carambola")
			level.fruit = Fruit.Carambola;
		else if (fruit == "grapes")
			level.fruit = Fruit.Grapes;
		else if (fruit == "orange")
			level.fruit = Fruit.Orange;
		else if (fruit == "pear")
			level.fruit = Fruit.Pear;
		else if (fruit == "pineapple")
			level.fruit = Fruit.Pineapple;
		else if (fruit == "tomato")
			level.fruit = Fruit.Tomato;
		else if (fruit == "beetroot")
			level.fruit = Fruit.Beetroot;
		else if (fruit == "mangosteen")
			level.fruit = Fruit.Mangosteen;
		else if (fruit == "dragonfruit")
			level.fruit = Fruit.Dragonfruit;
		else if (fruit == "noni")
			level.fruit = Fruit.Noni;
		else if (fruit == "watermelon")
			level.fruit = Fruit.Watermelon;
		else if (fruit == "bacuri")
			level.fruit = Fruit.Bacuri;
		else
			level.fruit = Fruit.Apple;

		// A zero or absent limit becomes uint.MaxValue. In the default unchecked context that
		// casts to -1, so unlimited is stored as -1.
		level.timeLimit = (int)(timelimit != 0? timelimit : uint.MaxValue);
		level.wordLimit = (int)(wordlimit != 0? wordlimit : uint.MaxValue);
		level.diamondDropRate = (int)diamondDropRate;
		level.frozenDropRate = (int)frozenDropRate;

		level.letterSpawnTime = letterSpawnTime;

		level.description = description;
		level.backgroundText = backgroundText;

		level.diamonds = diamondsToSpawnCounter;
		// This holds the whole trimmed level string, not just the d value.
		level.blockData = leveldata;

		// When any tutorial digit was found, an extra (-1,-1) entry is added after the last step.
		if (tutorialBlocks != null)
			tutorialBlocks.Add(new Point(-1,-1));

		level.blocks = blocks;
		level.tutorialBlocks = tutorialBlocks;
		level.tutorial = tutorial;
		level.partOfInitialTutorialSequence = partOfInitialTutorialSequence;
		level.skipObjectiveScreen = skipObjectiveScreen;
		level.gemTutorial = gemTutorial;
		level.drawTutorial = drawTutorial;
		level.dragTutorial = dragTutorial;
		level.hasGems = !noGems;
		level.mpTut = multiplayerTutorial;
		level.remainingMovesTutorial = remainingMovesTutorial;
		level.allowedWords = allowedWords;
		// The hash covers the whole trimmed level string, so any change to any field changes it.
		level.hash = Md5.Encode(leveldata);
		
		return level;
	}
}
