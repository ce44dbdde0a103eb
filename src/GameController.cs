/*
 * Forwards multiplayer game events to the game view, multiplayer menu and letter spawner assigned
 * in the editor, and holds no state of its own. Callers drive it through a game's lifetime: load,
 * start, feed level blocks and letters, then end the game and show results.
 */
using UnityEngine;
using Ralbevel;

public class GameController : MonoBehaviour {
  [PublicForEditor] public GameView gameView;
  [PublicForEditor] public MultiplayerMenu multiplayerMenu;
  [PublicForEditor] public LetterSpawner letterSpawner;

  public void DisplayInviteFromFriend (Friends.Friend friend) {
    multiplayerMenu.DisplayChallenge(friend.nickname);
  }

  public void LoadMultiplayerGame (bool isLocalBotGame) {
    // Shared game state is set up for multiplayer before the view is readied.
    CurrentGame.SetupMultiplayer();
    gameView.ReadyMPGame(isLocalBotGame);
  }

  public void OnStartMultiplayerGame() {
    // The game view becomes the base view and any side view is closed before the game starts.
    ViewManager.instance.SetBaseView(gameView).CloseSideView();
    gameView.StartMPGame();
  }

  public void SetLevelBlocks (string level) {
    letterSpawner.SetBlocks(level);
  }

  public void AddLetters (string letters) {
    letterSpawner.AddLettersToDrop(letters);
  }

  public void AddOpponentBlock (short x, short y) {
    letterSpawner.AddOpponentBlock(x, y, false);
  }

  public void RemoveOpponentBlock (short x, short y) {
    letterSpawner.RemoveOpponentBlock(x, y);
  }

  public string GetLevel() {
    return letterSpawner.GetCurrentBlocks();
  }

  public void EndMultiplayerGame (MultiplayerMatchInfo.Outcome outcome) {
    // Only a win passes true; draws and losses both pass false.
    letterSpawner.AfterMultiplayerGameEnd(outcome == MultiplayerMatchInfo.Outcome.WeWon);
  }

  public void ShowMultiplayerGameResults (MultiplayerMatchInfo matchInfo) {
    letterSpawner.ShowMPGameResults(matchInfo);
  }

  public void SetOpponentHasLeft (bool opponentHasLeft) {
    letterSpawner.SetOpponentHasLeft(opponentHasLeft);
  }

  public void EndMultiplayerGameDueToMidGameDisconnect() {
    Debug.Log("calling EndMPGame due to disconnect");
    // A disconnect ends the game as not won, and the connection-lost popup is shown after that.
    letterSpawner.AfterMultiplayerGameEnd(false);
    letterSpawner.ShowConnectionLostPopup();
  }
}
