using UnityEngine;

public class ShowFullColumn : MonoBehaviour 
{
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
