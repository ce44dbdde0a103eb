using UnityEngine;

// A block of the board. It falls to its target position (in its parent's space), reports the
// landing, and is destroyed on request once its destroy effect allows it.
public class Block : MonoBehaviour
{
	public int x;
	public int y;
	// True while the block moves or is part of a word being drawn.
	public bool isInUse;
	public bool destroying;
	public bool canDestroy = true;
	public bool isObjective;
	public bool isGem;
	public bool destroyInDestination;
	public bool soundAtDestination;
	public Gem.Type gemType;
	public Vector3 targetPosition;
	public Vector3 positionOffset;
	public float fallSpeed = 25f;

	protected virtual void Start()
	{
	}

	protected virtual void FixedUpdate()
	{
		if ( destroying )
		{
			if ( canDestroy )
			{
				Destroy( gameObject );
			}
			return;
		}
		Vector3 destination = targetPosition + positionOffset;
		Vector3 current = transform.localPosition;
		if ( current == destination )
		{
			return;
		}
		bool falling = current.y - destination.y > 0.01f;
		transform.localPosition = Vector3.MoveTowards( current, destination, fallSpeed * Time.fixedDeltaTime );
		if ( falling && transform.localPosition == destination )
		{
			Landed();
		}
	}

	private void Landed()
	{
		isInUse = false;
		if ( soundAtDestination )
		{
			soundAtDestination = false;
			AudioManager.instance.PlayBoxSpawn();
		}
		BoxHit();
		if ( destroyInDestination )
		{
			DestroyBlock();
		}
	}

	protected virtual void BoxHit()
	{
	}

	protected virtual void BoxDestroy()
	{
	}

	public virtual string GetSymbol()
	{
		return string.Empty;
	}

	public void DestroyBlock()
	{
		if ( destroying )
		{
			return;
		}
		destroying = true;
		canDestroy = true;
		BoxDestroy();
	}
}
