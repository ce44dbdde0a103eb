using UnityEngine;

// Holds the navigation buttons, which ViewManager moves along with the views.
public class NavButtonContainer : MonoBehaviour
{
}
