/*
 * Spins its object every frame at a speed picked once in Start between rpsMin and rpsMax
 * revolutions per second, optionally from a random starting angle and with axis components
 * randomly flipped.
 */
using UnityEngine;

public class Rotater : MonoBehaviour 
{
	
	public bool randomizeStart = false;
	public float rpsMin;
	public float rpsMax;
	
	public Vector3 axis;
	
	public bool localSpace = true;
	private float rps;
	
	public bool decimalAccuracy = false;
	
	public bool randomDirX;
	public bool randomDirY;
	public bool randomDirZ;
	
	void Start () 
	{
		rps = Random.Range( rpsMin, rpsMax );
		if( randomizeStart )
		{
			Rotate( axis, Random.Range( 0f, 360f ) );
		}
		
		//give a 50:50 change of a random axis having a different direction
		if( randomDirX && Random.value > 0.5f ){ axis.x *= -1; }
		if( randomDirY && Random.value > 0.5f ){ axis.y *= -1; }
		if( randomDirZ && Random.value > 0.5f ){ axis.z *= -1; }
	}
	
	void Update () 
	{
		// Converts revolutions to degrees for this frame, e.g. 0.5 rps with a 0.02 s frame gives
		// 3.6 degrees.
		float amount = (rps * Time.deltaTime * 360);
		
		Rotate( axis, amount );
	}
	
	void Rotate( Vector3 axis, float amount )
	{
		Space space = localSpace ? Space.Self : Space.World;
		// Without decimalAccuracy it rotates about the axis; with it, the axis components scale
		// the Euler angles instead.
		if( !decimalAccuracy )
		{
			transform.Rotate( axis, amount, space );
		}
		else
		{
			transform.Rotate( amount * axis.x, amount * axis.y, amount * axis.z, space );
		}
	}
	
}
