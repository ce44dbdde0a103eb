/*
 * On its first Update, sets token to an empty string, passes it once to any tokenReceived
 * listener, then sets tokenReady so later frames do nothing.
 */
using UnityEngine;

public class DeviceTokenWaiter : MonoBehaviour
{
	public delegate void TokenReceivedEvent (string token);

	[HideInInspector]
	public string token = string.Empty;

	public TokenReceivedEvent tokenReceived;

	private bool tokenReady;

	void Start ()
	{
		Debug.Log ("DeviceTokenWaiter start()");
	}

	void Update ()
	{
		if (!tokenReady) {
			token = string.Empty;
			Debug.Log ("sending token to listeners");
			if (tokenReceived != null) {
				tokenReceived (token);
			}
			tokenReady = true;
		}
	}
}
