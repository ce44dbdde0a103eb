// Stand-in for the iOS haptic feedback plugin's component: the game only requires it on an object;
// the device is Android, so it does nothing.
using UnityEngine;

public class iOSHapticFeedback : MonoBehaviour {}
