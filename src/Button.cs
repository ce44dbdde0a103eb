using System;
using UnityEngine;

// The game's own button, worked through the mouse messages its collider receives: mouse down
// presses it, mouse up releases it, and a release over it clicks it. The pressed texture shows
// while it is held down.
public class Button : MonoBehaviour
{
	public event Action clicked = delegate {};
	public event Action pressed = delegate {};
	public event Action released = delegate {};

	public Texture pressedTexture;
	// Plays the click sound at the press instead of at the click.
	public bool soundAtPress;
	public bool heldDown;
	public AudioClip clickSound;

	private Texture defaultTexture;

	protected Renderer renderer
	{
		get { return GetComponent<Renderer>(); }
	}

	protected virtual void Awake()
	{
		if ( renderer != null )
		{
			defaultTexture = renderer.material.mainTexture;
		}
	}

	protected virtual void OnEnable()
	{
		if ( heldDown )
		{
			MakeNormal();
		}
	}

	protected virtual void OnMouseDown()
	{
		MakePressed();
		if ( soundAtPress )
		{
			PlayClickSound();
		}
		pressed();
	}

	protected virtual void OnMouseUp()
	{
		if ( heldDown )
		{
			MakeNormal();
			TriggerRelease();
		}
	}

	protected virtual void OnMouseUpAsButton()
	{
		CallClick();
	}

	protected virtual void MakePressed()
	{
		heldDown = true;
		ForceTexturePressed();
	}

	protected virtual void MakeNormal()
	{
		heldDown = false;
		ForceLoadDefaultTexture();
	}

	public void CallClick()
	{
		if ( !soundAtPress )
		{
			PlayClickSound();
		}
		clicked();
	}

	public void ForceLoadDefaultTexture()
	{
		if ( renderer != null && defaultTexture != null )
		{
			renderer.material.mainTexture = defaultTexture;
		}
	}

	public void ForceTexturePressed()
	{
		if ( renderer != null && pressedTexture != null )
		{
			renderer.material.mainTexture = pressedTexture;
		}
	}

	public void TriggerRelease()
	{
		released();
	}

	private void PlayClickSound()
	{
		if ( clickSound != null && Player.audioEnabled )
		{
			AudioSource.PlayClipAtPoint( clickSound, transform.position );
		}
	}
}
