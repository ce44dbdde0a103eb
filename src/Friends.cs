/*
 * Keeps the player's list of Facebook friends and enriches it with game data from the backend.
 * FBManager adds friends by Facebook id and calls FacebookFriendListUpdated, which starts a poller
 * that sends all ids to Backend.UpdateFriends. The reply is parsed into each Friend's public id,
 * nickname, score, rating and rank. The loading flag, the stored exception and the timestamp are
 * shared by the load callbacks and by GetUpToDateFriendList, which waits frame by frame until a
 * load settles or a deadline passes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ralbevel;

public class Friends : MonoBehaviour
{
	private static Friends _instance = null;

	public delegate void FriendListEvent (List<Friend> friends);

	/// <summary>
	/// Per-friend record; Updated fires whenever the score, rating, rank, invite state or rate
	/// limiter changes.
	/// </summary>
	public class Friend
	{
		public delegate void VoidEvent ();

		private const float minNotifyIntervalSeconds = 60;

		public bool infoReady;

		public ulong publicId;
		public string nickname;

		public string facebookId;

		public Texture2D picture;

		public VoidEvent Updated;
		/// <summary>
		/// Starting at -60 puts the window end at 0, so recentlyInvited is false as soon as
		/// Time.time passes zero.
		/// </summary>
		private float notifySentTime = -minNotifyIntervalSeconds;
		private bool _sendingInvite;
		private int _mpScore;
		private int _rating;
		private int _rank;

		public int mpScore {
			get {
				return _mpScore;
			}
			// Assigning an equal value does nothing, so Updated fires only on real changes; the
			// same holds for rating, rank and sendingInvite.
			set {
				if (_mpScore != value) {
					_mpScore = value;
					Update ();
				}
			}
		}

		public int rating {
			get {
				return _rating;
			}
			set {
				if (_rating != value) {
					_rating = value;
					Update ();
				}
			}
		}

		public int rank {
			get {
				return _rank;
			}
			set {
				if (_rank != value) {
					_rank = value;
					Update ();
				}
			}
		}

		public bool canInvite {
			get {
				// A friend whose backend reply has not set publicId stays at 0 and cannot be
				// invited.
				return !recentlyInvited && publicId != 0;
			}
		}

		public bool recentlyInvited {
			get {
				// For example, an invite started at Time.time 100 keeps this true until 160.
				return Time.time <= notifySentTime + minNotifyIntervalSeconds;
			}
		}

		public bool sendingInvite {
			get {
				return _sendingInvite;
			}
			set {
				if (_sendingInvite != value) {
					// Only the change from false to true stamps the time; clearing the flag leaves
					// the 60 second window running.
					if (value) {
						notifySentTime = Time.time;
					}
					_sendingInvite = value;
					Update ();
				}
			}
		}

		public void ClearNotifyRateLimiter ()
		{
			// Resets the window so canInvite depends only on publicId again, and notifies
			// listeners.
			notifySentTime = -minNotifyIntervalSeconds;
			Update ();
		}

		private void Update ()
		{
			if (Updated != null) {
				Updated ();
			}
		}
	}

	private List<Friend> friends = new List<Friend> ();

	public static Friends instance {
		get {
			if (_instance == null) {
				var go = new GameObject ("Friends");
				_instance = go.AddComponent<Friends> ();
			}
			return _instance;
		}
	}

	private bool facebookFriendListInitialized = false;
	private System.Exception exceptionWhileLoadingFriendsList = null;

	public void FacebookFriendListUpdated ()
	{
		// Marks that FBManager has delivered a list, which GetUpToDateFriendList requires before
		// it forces a refresh; Analytics gets the count of friends with backend info only when the
		// list is non-empty.
		facebookFriendListInitialized = true;
		// Trigger backend updating immediately
		UpdateFriendsFromBackend ().AndThen (() => {
			if (friends.Count > 0) {
				Analytics.instance.FriendListLoaded (friends.Count (f => f.infoReady));
			}
		});
	}

	private const double backendRefreshDelay = 15 * 60;

	private GentlePoller friendListPoller = null;
	/// <summary>
	/// Stays true until the first load succeeds or fails; FriendsListPollerCoroutine waits on it.
	/// </summary>
	private bool friendsListLoadingInProgress = true;
	private double lastFriendListUpdateTimestamp;
	public FriendListEvent listUpdated;

	public CoroutineTask UpdateFriendsFromBackend ()
	{
		EnsurePeriodicUpdateStarted ();
		return friendListPoller.SkipWaiting ();
	}

	private CoroutineTask UpdateFriendsFromBackendImpl ()
	{
		// Stamped before the request, so the age checked by GetUpToDateFriendList counts from the
		// start of the last attempt, whether it succeeded or not.
		lastFriendListUpdateTimestamp = TimeUtils.GetCurrentUnixTimestampSeconds ();

		// With no friends, an empty reply is passed to OnUpdateFriendsSuccess, which still ends
		// the loading state and fires listUpdated.
		if (friends.Count == 0) {
			Debug.Log ("No friends with game from FB. Skipping loading of friends list.");
			OnUpdateFriendsSuccess (string.Empty);
			return CoroutineTask.Successful ();
		} else {
			string[] ids = new string[friends.Count];
			for (int i = 0; i < friends.Count; ++i) {
				ids [i] = friends [i].facebookId;
			}

			// On success the reply is parsed, then cached friend scores are refreshed under a 30
			// second deadline; failures of the returned task go to OnUpdateFriendsFailure.
			CoroutineTask task = Backend.instance.UpdateFriends (ids)
				.AndThen (OnUpdateFriendsSuccess)
				.AndThenAsync (() => {
					// Since our friend list is up like now, use our possibly slightly stale highscore data from backend.
					// This saves data and backend traffic.
					return HighscoreService.instance.StartUpdatingCachedFriendScoresIfStale (new Deadline (30));
				});
			task.WhenFailed (OnUpdateFriendsFailure);
			return task;
		}
	}

	private void OnUpdateFriendsSuccess (string response)
	{
		exceptionWhileLoadingFriendsList = null;

		try {
			// Each non-empty line holds id;nickname;facebookId;score;rating and a sixth field for
			// RankManager, with extra fields ignored; "42;nick;123;10;1500;300" updates the friend
			// with Facebook id 123.
			string[] lines = response.Split ('\n');
			foreach (var line in lines) {
				if (line.Length == 0) {
					continue;
				}
				var values = line.Split (';');
				if (values.Length >= 6) {
					var friend = GetFriendWithFacebookId (values [2]);
					if (friend != null) {
						friend.publicId = ulong.Parse (values [0]);
						friend.nickname = values [1];
						friend.mpScore = int.Parse (values [3]);
						friend.rating = int.Parse (values [4]);
						friend.rank = RankManager.GetRankFromScore (int.Parse (values [5]));
						friend.infoReady = true;
					} else {
						Debug.LogWarning ("friend not found with id " + values [2]);
					}
				} else {
					Debug.LogWarning ("Invalid data line from updatefriends: " + line);
				}
			}
		} catch (System.Exception ex) {
			Debug.LogWarning ("Failed to parse friend data from backend: " + ex);
			// A parse error abandons the remaining lines. It is stored only during the first load,
			// so later refresh errors do not make waiters throw.
			if (friendsListLoadingInProgress) {
				exceptionWhileLoadingFriendsList = ex;
			}
		}

		// Runs after both paths so that waiters stop polling, the poller exists even when this was
		// reached directly, and listUpdated sees the new values.
		friendsListLoadingInProgress = false;
		EnsurePeriodicUpdateStarted ();
		TriggerUpdate ();
	}

	private void OnUpdateFriendsFailure (System.Exception e)
	{
		Debug.LogWarning ("Failed to update friendlist: " + e);
		// Ends the loading state and stores the error so the next GetUpToDateFriendList call
		// forces a refresh.
		friendsListLoadingInProgress = false;
		exceptionWhileLoadingFriendsList = e;
		EnsurePeriodicUpdateStarted ();
	}

	private void EnsurePeriodicUpdateStarted ()
	{
		if (friendListPoller == null) {
			// Created once with a 900 second refresh delay; later calls do nothing.
			friendListPoller = new GentlePoller (UpdateFriendsFromBackendImpl, backendRefreshDelay, 2700);
			friendListPoller.WaitAndStart ();
		}
	}

	public CoroutineTask<List<Friend>> GetUpToDateFriendList (double maxFriendListAge, Deadline deadline)
	{
		if (facebookFriendListInitialized) {
			// Refreshes first only when the last attempt is older than maxFriendListAge seconds or
			// failed; with an age limit of 300 and a refresh 400 seconds ago, the backend is
			// queried before waiting.
			if (TimeUtils.GetCurrentUnixTimestampSeconds () - lastFriendListUpdateTimestamp > maxFriendListAge ||
			    exceptionWhileLoadingFriendsList != null) {
				return UpdateFriendsFromBackend ().TransformAsync (() => {
					return GetFriendListLoadingTask (deadline);
				});
			}
		}

		return GetFriendListLoadingTask (deadline);
	}

	private CoroutineTask<List<Friend>> GetFriendListLoadingTask (Deadline deadline)
	{
		return CoroutineTask.Start< List<Friend> > ((System.Action<List<Friend>> setResult) => {
			return FriendsListPollerCoroutine (deadline, setResult);
		}
		).LogAndRethrowException ("loading friend list");
	}

	private IEnumerator FriendsListPollerCoroutine (Deadline deadline, System.Action<List<Friend>> setResult)
	{
		do {
			// Because this is checked first, once any load has finished the live list is returned,
			// even if an error was recorded.
			if (!friendsListLoadingInProgress) {
				setResult (friends);
				yield break;
			}

			if (exceptionWhileLoadingFriendsList != null) {
				throw exceptionWhileLoadingFriendsList;
			}

			// Polls once per physics step; the do-while runs at least once even if the deadline
			// has already passed.
			yield return new WaitForFixedUpdate ();
		} while(!deadline.hasPassed);

		throw new DeadlineExceededException ("Deadline exceeded while waiting for friends list");
	}


	public void TriggerUpdate ()
	{
		if (listUpdated != null) {
			// Handlers receive the internal list itself, not a copy.
			listUpdated (friends);
		}
	}

	public Friend GetFriendWithName (string name)
	{
		int i = friends.FindIndex ((Friend f) => {
			return f.nickname == name;
		});
		if (i >= 0) {
			return friends [i];
		}
		return null;
	}

	public Friend GetFriendWithFacebookId (string id)
	{
		int i = friends.FindIndex ((Friend f) => {
			return f.facebookId == id;
		});
		if (i >= 0) {
			return friends [i];
		}
		return null;
	}

	public Friend AddFriendWithId (string fbid)
	{
		// Looking up first keeps Facebook ids unique in the list.
		Friend f = GetFriendWithFacebookId (fbid);
		if (f == null) {
			f = new Friend ();
			friends.Add (f);
			f.facebookId = fbid;
		}
		return f;
	}

	public void Clear ()
	{
		// Only empties the list; the loading flags, timestamp and poller keep their state.
		friends.Clear ();
	}

	public List<Friend> GetFriendList ()
	{
		return friends;
	}

	public void SetFriendMultiplayerRank (ulong friendPublicId, int newMultiplayerRank)
	{
		// Friends not yet matched by the backend all have publicId 0, so passing 0 changes every
		// one of them.
		foreach (var friend in friends) {
			if (friend.publicId == friendPublicId) {
				friend.rank = newMultiplayerRank;
			}
		}
	}
}
