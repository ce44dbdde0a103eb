/*
 * Shows the advertising ID upper-cased, or ? if fetching it fails. A press copies the shown text
 * to the clipboard and shows a notice.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

public class AdvertiserIDButton : MonoBehaviour
{
	public TextMesh text;
	public CopiedNotification copiedNotification;

	void Start()
	{
		Analytics.instance.GetAdvertisingId().LogAndRethrowException("getting advertiser ID").WhenComplete(adId => {
			text.text = adId.ToUpper();
		}, _ => {
			text.text = "?";
		});
	}

	void OnMouseDown()
	{
		UniClipboard.SetText(text.text);
		copiedNotification.Show();
	}
}
