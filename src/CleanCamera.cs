/*
 * Declares a component whose only member is an empty Start method.
 */
using UnityEngine;

public class CleanCamera : MonoBehaviour
{   
	
	// Use this for initialization
	void Start()
	{
	}
}
