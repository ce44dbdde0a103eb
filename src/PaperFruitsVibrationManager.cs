/*
 * Plays one fixed vibration pattern through VibrationManager; the object also needs
 * iOSHapticFeedback.
 */
using UnityEngine;

[RequireComponent (typeof(iOSHapticFeedback))]
public class PaperFruitsVibrationManager : MonoBehaviour
{
	public void TriggerLightVibration ()
	{
		VibrationManager.Vibrate (new long[] { 0, 30, 60, 80 }, -1);
	}
}
