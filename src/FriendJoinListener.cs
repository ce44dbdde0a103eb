/*
 * Reacts to Firebase messages about multiplayer invites by reloading the friend list, finding the
 * sender by public id, and handing that friend to Multiplayer. Start subscribes OnNewMessage once
 * view initialization has finished and the receiver is available, and OnDestroy unsubscribes.
 * OnNewMessage routes invites and invite replies to separate handlers. Popups are shown and closed
 * along the way, so a launch from a notification shows progress and, on failure, a connection-lost
 * message.
 */
using UnityEngine;
using Ralbevel;

public class FriendJoinListener : MonoBehaviour {
  [PublicForEditor] public View connectingPopup;
  [PublicForEditor] public View connectionLostPopup;
  [PublicForEditor] public MultiplayerMenu multiplayerMenu;

  void Start() {
    // The listener is added only after ViewManager initialization completes and the
    // FirebaseReceiver task yields a receiver.
    ViewManager.instance.initialization.TransformAsync(() => FirebaseReceiver.instance).AndThen(r => r.AddListener(OnNewMessage));
  }
  void OnDestroy() {
    FirebaseReceiver.instance.WhenSucceeded(r => r.RemoveListener(OnNewMessage));
  }

  /// <summary>
  /// Message types other than the three checked here are ignored.
  /// </summary>
  void OnNewMessage(FirebaseReceiver.Message message) {
    if (message is FirebaseReceiver.MultiplayerInvite) {
      HandleInvite(message as FirebaseReceiver.MultiplayerInvite);
    } else if (message is FirebaseReceiver.AcceptedMultiplayerInvite) {
      var msg = message as FirebaseReceiver.AcceptedMultiplayerInvite;
      HandleInviteReply(msg.senderPublicId, true);
    } else if (message is FirebaseReceiver.RejectedMultiplayerInvite) {
      var msg = message as FirebaseReceiver.RejectedMultiplayerInvite;
      HandleInviteReply(msg.senderPublicId, false);
    }
  }

  void HandleInvite(FirebaseReceiver.MultiplayerInvite invite) {
    // Only a launch from the notification shows the connecting popup; an invite arriving while the
    // app is running gets none.
    if (invite.appWasOpenedThroughNotification) {
      Debug.Log("App opened from invite");
      ViewManager.instance.ShowPopup(connectingPopup);
    }
    CoroutineTask.FromFactory(() => GetUpToDateFriendOrFail(invite.senderPublicId)).WhenComplete(
      (Friends.Friend friend) => {
      Multiplayer.instance.DisplayInviteFromFriend(friend, invite.senderMultiplayerVersion);
      if (invite.appWasOpenedThroughNotification) {
        ViewManager.instance.RevealRightSideView(multiplayerMenu);
        ViewManager.instance.CloseAllPopups();
      }
    }, (System.Exception e) => {
      // On failure the connecting popup is closed only if it is the one on screen, and the
      // connection-lost popup appears only for launches from a notification.
      Debug.LogException(e);
      CloseConnectingPopupIfVisible();
      if (invite.appWasOpenedThroughNotification) {
        ViewManager.instance.ShowPopup(connectionLostPopup);
      }
    });
  }

  void HandleInviteReply(ulong senderPublicId, bool accepted) {
    // Unlike invites, a failed lookup here always shows the connection-lost popup.
    GetUpToDateFriendOrFail(senderPublicId).WhenComplete(
      friend => Multiplayer.instance.FriendOpenedInvite(friend, accepted), e => {
      Debug.LogError("Failed to get friend info so not joining friend: " + e);
      CloseConnectingPopupIfVisible();
      ViewManager.instance.ShowPopup(connectionLostPopup);
    });
  }

  void CloseConnectingPopupIfVisible() {
    if (ViewManager.instance.currentPopupView == connectingPopup)
      ViewManager.instance.ClosePopup();
  }

  CoroutineTask<Friends.Friend> GetUpToDateFriendOrFail(ulong publicId) {
    // The sender must be in the freshly fetched list; a missing public id throws, so callers take
    // their failure path.
    return Friends.instance.GetUpToDateFriendList(5, new Deadline(20)).Transform<Friends.Friend>(friends => {
      var friend = friends.Find(f => f.publicId == publicId);
      if (friend == null)
        throw new System.Exception("Failed to find friend with public ID specified by Firebase message: " + publicId);
      return friend;
    });
  }
}
