// What a level asks of the player: a score, collecting the fruit blocks placed at the start
// (the "button at start"), or clearing every copy of one letter.
public enum Objective
{
	Score,
	ButtonAtStart,
	ClearSameLetter
}
