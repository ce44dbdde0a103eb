// The kind of block that LetterSpawner drops next, as NextBlockIndicator shows it.
public enum NextBlockType
{
	Normal,
	Diamond,
	Frozen,
	Gem
}
