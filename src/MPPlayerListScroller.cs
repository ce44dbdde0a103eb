using System;
using System.Collections.Generic;
using UnityEngine;

// The list of the player's friends in the multiplayer menu; tells when their number changes.
public class MPPlayerListScroller : MonoBehaviour {
  public event Action FriendCountChanged = delegate {};

  int friendCount;

  void OnEnable() {
    Friends.instance.listUpdated += FriendListUpdated;
    FriendListUpdated(Friends.instance.GetFriendList());
  }

  void OnDisable() {
    Friends.instance.listUpdated -= FriendListUpdated;
  }

  void FriendListUpdated(List<Friends.Friend> friends) {
    if (friends.Count != friendCount) {
      friendCount = friends.Count;
      FriendCountChanged();
    }
  }

  public bool HasFriends() {
    return friendCount > 0;
  }
}
