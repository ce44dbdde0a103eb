// The special effect a gem puts on the next letter the player touches.
public enum Special
{
	None,
	ChangeVowel,
	ChangeConsonant,
	ChangeToAsterisk,
	RowBomb,
	FindLongestWord,
	ShuffleAll
}
