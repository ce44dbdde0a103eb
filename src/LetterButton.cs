/*
 * Represents one letter tile that the player selects by touching it and then dragging across
 * neighbouring tiles. All tiles share one static DrawEvent, so a single drag can collect tiles one
 * after another. A touch begin starts a drag, touching extends it to adjacent tiles, and the
 * static touch end confirms or cancels the word through WordToTry. FixedUpdate animates the press
 * offset, the flash and the tutorial highlight on the background cube's material. The block type
 * and letter setters change the cube's orientation, colour, texture and letter visibility, and the
 * random-letter helpers draw letters from LetterGenerator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LetterButton : Block
{
	public enum Type
	{
		Normal = 0,
		Frozen = 1,		// Frozen blocks are inverted normal blocks
		Reusable = 2,
		Ghost = 3,		// Ghost blocks are normal blocks but cannot be selected
		Hidden = 4,		// Hidden blocks are normal blocks that dont show the letter
		Empty = 5
	}
	
	public delegate void OnLetterClickEvent( LetterButton button );
	/// <summary>
	/// Raised by SelectBox for each tile added to the word. Tiles are only selected while a handler
	/// is subscribed, so the invocation never runs with no handler.
	/// </summary>
	public event OnLetterClickEvent letterClicked;
	
	
	/// <summary>
	/// Holds a single drag's state. One static instance is shared by every button, so the drag can
	/// pass from tile to tile. The count field starts at 0, rises by one for each selected tile and
	/// is zeroed in EndDrawEvent.
	/// </summary>
	private class DrawEvent
	{
		public List<LetterButton> buttons = new List<LetterButton>();
		public Coord lastCoord = null;
		public bool isActive = false;
		public int count = 0;
	}
	
	class Coord
	{
		public int x;
		public int y;
		
		public Coord( int x, int y )
		{
			this.x = x;
			this.y = y;
		}
	}
 
    public TouchableButton button;
    public Material pressedMaterial;
    protected bool disabled = false;
	private static DrawEvent drawEvent = new DrawEvent();
	/// <summary>
	/// Holds '_' until SetLetter is called. A '*' marks a joker, which shows the joker icon instead
	/// of text.
	/// </summary>
	private char letter = '_';
	public bool isClicked = false;
	
	private Type type = Type.Normal;
	
	public TextMesh letterText;
	public Renderer jokerIcon;
	public Transform backgroundCube;
	public LetterSpawner letterSpawner;
	public Texture selectedTexture;
	public Texture templateTexture;
	public Texture flashTexture;
	public Texture reusableBlockTexture;
	public EffectSpawner destroyedEffectSpawner;
	public EffectSpawner hitEffectSpawner;
	public EffectSpawner gemUseEffectSpawner;
	public EffectSpawner gemUseRowEffectSpawner;
	
	private ParticleSystem destroyedEffect;
	private ParticleSystem hitEffect;
	private ParticleSystem gemUseEffect;
	private ParticleSystem gemUseRowEffect;
	
	private Texture cubeTexture = null;

	//Used for animating the button press
	float pressedAmount = 0;
	//Possition of button when pressed (moves toward pressed position at pressMovementPerSec)
	Vector3 pressedPosition = new Vector3( 0, 0, 0.7f );
	/// <summary>
	/// Gives a full press in about 1/6 s. With a fixed step of 0.02 s, pressedAmount rises by 0.12
	/// per step and reaches 1 on the ninth step, where it is clamped.
	/// </summary>
	float pressMovementPerSec = 6f;
	//Position of button when unpressed 
	Vector3 basePosition = new Vector3();
	
	//Highlight timer used for tutorial highlighting
	private const float tutorialHighlightTime = 0.6f;
	/// <summary>
	/// Counted down in FixedUpdate. While it is positive, the cube shows the selected texture.
	/// </summary>
	private float highlightTimer = 0;
	
	
	private float flashTimer = 0f;
	private const float flashTime = 3f;
	
	private void OnEnable()
	{
	}

    /// <summary>
    /// Spawns each effect once. A missing spawner leaves its effect null, and every later Play call
    /// checks for null first.
    /// </summary>
    protected override void Start()
    {
		if ( hitEffectSpawner != null )
		{
			hitEffect = hitEffectSpawner.Spawn();
		}
		
		if ( destroyedEffectSpawner != null )
		{
			destroyedEffect = destroyedEffectSpawner.Spawn();
		}
		
		if ( gemUseEffectSpawner != null )
		{
			gemUseEffect = gemUseEffectSpawner.Spawn();
		}
		
		if ( gemUseRowEffectSpawner != null )
		{
			gemUseRowEffect = gemUseRowEffectSpawner.Spawn();
		}
		base.Start();
    }
	
	private static void Log(string msg)
	{
	}
	
    public void OnTouchBegin()
    {
		Log("OnTouchBegin");
		// Ignores touches while the game is paused or disabled, so no drag starts.
		if ( CurrentGame.paused || CurrentGame.disabled )
		{
			Log ("OnTouchBegin:return,paused/disabled");
			return;
		}
		
		StartDrawEvent();
    }

	public void OnTouching()
	{
		CheckDrawEvent();
	}

    /// <summary>
    /// Static because ending a drag affects the shared DrawEvent rather than one tile. While paused
    /// or disabled, the word is cancelled instead of confirmed.
    /// </summary>
    public static void OnTouchEnd()
    {
		Log("OnTouchEnd");
		if ( CurrentGame.paused || CurrentGame.disabled )
		{
			Log ("OnTouchEnd:cancel,pause:" + CurrentGame.paused + ",disabled:" + CurrentGame.disabled);
			WordToTry.CancelWord();
			return;
		}
		
		EndDrawEvent();
    }
	
	/// <summary>
	/// Adds this tile only when it lies within one step of the last selected tile on both x and y,
	/// which includes diagonals. For example, if lastCoord is (2,3), tiles with x from 1 to 3 and y
	/// from 2 to 4 qualify. The last tile itself is excluded because its isClicked is already set.
	/// </summary>
	private void CheckDrawEvent()
	{
		if ( drawEvent.isActive
			&& drawEvent.lastCoord != null
			&& x <= drawEvent.lastCoord.x + 1 && x >= drawEvent.lastCoord.x - 1
			&& y <= drawEvent.lastCoord.y + 1 && y >= drawEvent.lastCoord.y - 1
			&& letterClicked != null
			&& !isClicked
			&& type != Type.Frozen
			&& type != Type.Ghost )
		{
			SelectBox( drawEvent.count );
		}
	}
	
	
	private void StartDrawEvent()
	{
		Log("StartDrawEvent");
		// If an earlier drag is still active, it is ended first, which confirms that word and
		// zeroes count.
		if ( drawEvent.isActive )
		{
			Debug.Log("in start event after starting event!");
			Log ("StartDrawEvent:start after start");
            EndDrawEvent();
			
		}
		
		// Frozen and Ghost tiles return before isActive is set, so a drag starting on them selects
		// nothing.
		if ( type == Type.Frozen || type == Type.Ghost )
		{
			Log ("StartDrawEvent:return,frozen");
			return;
		}
		
		drawEvent.buttons.Clear();
		drawEvent.isActive = true;
		
		if ( letterClicked != null && !isClicked)
		{
			Log("StartDrawEvent:click letter");
			SelectBox( 0 );
		}
	}
	
	/// <summary>
	/// Passes the running count (0 for the first tile) to the audio manager. isClicked stops the
	/// tile being picked twice in one drag. Storing this tile's position as lastCoord means the
	/// next tile must be adjacent to it.
	/// </summary>
	private void SelectBox( int count )
	{
		AudioManager.instance.PlayBoxSelect( count );
		isClicked = true;
		isInUse = true;
		letterClicked(this);
		
		drawEvent.lastCoord = new Coord( x, y );
		
		backgroundCube.GetComponent<Renderer>().material.SetTexture("_Texture2", selectedTexture);
		
		drawEvent.count++;
	}
	
	
	/// <summary>
	/// Confirms the word only if a drag is active, but always zeroes count for the next drag.
	/// </summary>
	private static void EndDrawEvent()
	{
		Log("EndDrawEvent");
		if ( drawEvent.isActive )
		{
			Log ("EndDrawEvent:confirmword");
			WordToTry.ConfirmWord();
			
		    drawEvent.isActive = false;
		}
		else
		{
			Log ("EndDrawEvent:draw wasnt active");
		}
		
		drawEvent.count = 0;
	}
	
	protected override void FixedUpdate()
	{
		// While destroying, the press animation is skipped. canDestroy is set once the destroy
		// effect has stopped or if there is none.
		if ( destroying )
		{
			//Once the destroy effect is finished, mark us as ready for removal
			if ( destroyedEffect == null || !destroyedEffect.isPlaying )
			{
				canDestroy = true;
			}
			base.FixedUpdate();
			return;
		}
		
		bool movementChanged = false;
		
		//Calculate button push movement
		if ( isClicked )
		{
			if ( pressedAmount < 1 )
			{
				movementChanged = true;
				pressedAmount += pressMovementPerSec * Time.fixedDeltaTime;
				if ( pressedAmount > 1 )
				{
					pressedAmount = 1;
				}
			}
		}
		else if ( pressedAmount > 0 )
		{
			movementChanged = true;
            pressedAmount -= pressMovementPerSec * Time.fixedDeltaTime;
			if ( pressedAmount < 0 )
				{
					pressedAmount = 0;
				}
		}
		
		//Update button position if we are in motion
		if ( movementChanged )
		{
			// Moves the tile from its base offset toward the pressed offset. With a pressed z of
			// 0.7 and pressedAmount at 0.5, the tile sits 0.35 further along z than its base.
			positionOffset = basePosition + Vector3.Lerp( Vector3.zero, pressedPosition, pressedAmount );
			SetHighlight( pressedAmount );
		}
		
		//Update flashing
		if ( flashTimer > 0 )
		{
			flashTimer -= Time.fixedDeltaTime;
			Material mat = backgroundCube.GetComponent< Renderer >().material;
			
			// Gives a whiteness value between 0 and 1 that repeats about every 0.785 s. At
			// flashTimer 0 the sine is -1, so whiteness settles near 0 as the flash ends.
			float flashAmount = (Mathf.Sin( flashTimer * 8f - Mathf.PI/2 ) + 1)/ 2;
			mat.SetFloat( "_Whiteness", flashAmount );
		}
		
		//Update highlighting
		if ( highlightTimer > 0 )
		{
			highlightTimer -= Time.fixedDeltaTime;
			// When the highlight runs out, the normal look is restored unless the tile is
			// currently selected.
			if ( highlightTimer <= 0 && !isClicked )
			{
				SetNormalColor();
			}
			else
			{
				backgroundCube.GetComponent<Renderer>().material.mainTexture = selectedTexture;
			}
		}
		base.FixedUpdate();
	}

	private void SetHighlight( float amount )
	{
		Material mat = backgroundCube.GetComponent< Renderer >().material;
		mat.SetFloat( "_Blend", Mathf.Clamp( amount, 0, 1 ) );
	}
	
	public void SetFlashing()
	{
		flashTimer = flashTime;
	}
	
	public void Highlight()
	{
		highlightTimer = tutorialHighlightTime;
	}
	
	public bool MatchesLetter( char toCompare )
	{
		return letter == toCompare;
	}
	
	public char GetLetter()
	{
		return letter;
	}
	
	public void RandomizeCube()
	{
		if ( backgroundCube != null && letterText != null )
		{
			//Give each box a random offset, but modify the forward position to accomidate this offset
			pressedPosition.z += basePosition.z; // the previous offset's share is given back first
			basePosition.z = UnityEngine.Random.Range(-0.1f,0.5f);
			basePosition.x = UnityEngine.Random.Range(-0.01f,0.01f);
			// Keeps the fully pressed z fixed. For example, with pressed z 0.7 and base 0, a new
			// base of 0.3 gives pressed 0.4, so the pressed sum stays 0.7.
			pressedPosition.z -= basePosition.z;
			positionOffset = basePosition;
			
			//Give each box a y rotation between +- 3 degrees
			transform.localEulerAngles = new Vector3( 0, UnityEngine.Random.Range(-3f,3f), 0 );
	
			SetNormalColor();
			
			// Caches the texture so that SetLetter and Reset can put it back after selection swaps
			// it.
			cubeTexture = backgroundCube.GetComponent< Renderer >().material.mainTexture;
		}
	}
	
	/// <summary>
	/// Ghost tiles get an alpha of 0.15 on both the cube and the letter. The letter's alpha is
	/// restored only in SetBlockType when a tile leaves Ghost.
	/// </summary>
	private void SetNormalColor()
	{
		backgroundCube.GetComponent<Renderer>().material.mainTexture = templateTexture;
		Color color = ColorService.GetProfileForFruit(CurrentGame.level.fruit).block;
		if ( type == Type.Ghost )
		{
			color.a = 0.15f;
		}
		backgroundCube.GetComponent< Renderer >().material.color = color;
		if ( type == Type.Ghost )
		{
			Color c = letterText.color;
			c.a = 0.15f;
			letterText.color = c;
		}
	}

	public bool CanUseGem()
	{
		return type != Type.Frozen && type != Type.Ghost;
	}
	
	/// <summary>
	/// A joker shows its icon, and any other letter shows the text. Passing false hides both.
	/// </summary>
	private void SetLetterVisibility( bool visible )
	{
		bool isJoker = letter == '*';
		letterText.GetComponent<Renderer>().enabled = (!isJoker) && visible;
		jokerIcon.enabled = (isJoker) && visible;
	}
	
	
	public void SetBlockType( Type newType )
	{
		//Do nothing if we arent becomming a different type
		if ( type == newType )
		{
			return;
		}
		
		//Store our previous type so we know what changes we need to make
		Type oldType = type;
		type = newType;
		
		if ( oldType == Type.Ghost )
		{
			Color c = letterText.color;
			c.a = 1f;
			letterText.color = c;
		}
		
		// Turns the cube 180 degrees and moves it 1 unit along its own z. Because it has turned,
		// the same turn and move when returning to Normal brings it back to its original pose.
		if ( newType == Type.Frozen )
		{
			Vector3 e = backgroundCube.localEulerAngles;
			e.y -= 180;
			backgroundCube.localEulerAngles = e;
			backgroundCube.Translate( new Vector3(0, 0, 1) );
			SetLetterVisibility( false );
		}
		else if ( newType == Type.Reusable )
		{
			backgroundCube.GetComponent<Renderer>().material.color = Color.white;
			backgroundCube.GetComponent<Renderer>().material.mainTexture = reusableBlockTexture;
		}
		else if ( newType == Type.Normal )
		{
			if ( oldType == Type.Frozen )
			{
				Vector3 e = backgroundCube.localEulerAngles;
				e.y -= 180;
				backgroundCube.localEulerAngles = e;
				backgroundCube.Translate( new Vector3(0, 0, 1) );
				SetLetterVisibility( true );
			}
			
			SetNormalColor();
		}
		else if ( newType == Type.Ghost )
		{
			SetNormalColor();
		}
		else if ( newType == Type.Hidden )
		{
			SetLetterVisibility( false );
			SetNormalColor();
		}
		
		// Re-caches the texture, because the Reusable and SetNormalColor branches may have
		// replaced it.
		cubeTexture = backgroundCube.GetComponent< Renderer >().material.mainTexture;
	}
	
	
	public Type GetBlockType()
	{
		return type;
	}
	
	/// <summary>
	/// Also makes the letter visible and restores the cached cube texture, clearing a selected
	/// look.
	/// </summary>
	public void SetLetter( char newLetter )
	{
		letter = newLetter;
		
        if (letterText != null)
		{
			SetLetterVisibility( true );
			letterText.text = letter.ToString();
			backgroundCube.GetComponent< Renderer >().material.mainTexture = cubeTexture;
		}
	}
	
	public void TriggerSpecialEffect()
	{
		if ( gemUseEffect != null )
		{
			gemUseEffect.Play();
		}
	}
	
	public void TriggerSpecialRowEffect()
	{
		if ( gemUseRowEffect != null )
		{
			gemUseRowEffect.Play();
		}
	}
	
	public void MakeSpecial()
	{
		SetLetter( '*' );
	}
	
	/// <summary>
	/// Repeats until the generated letter differs from the current one, so the tile always visibly
	/// changes.
	/// </summary>
	public void MakeRandomLetter()
	{
		RandomizeCube();
		
		char original = letter;
		
		while ( letter == original )
		{
			SetLetter( LetterGenerator.GenerateLetter() );
		}
	}
	
	public void MakeRandomVowel()
	{
		char original = letter;
		
		while ( letter == original )
		{
			SetLetter( LetterGenerator.GenerateLetter( LetterGenerator.LetterType.Vowel ) );
		}
	}
	
	public void MakeRandomConsonant()
	{
		char original = letter;
		
		while ( letter == original )
		{
			SetLetter( LetterGenerator.GenerateLetter( LetterGenerator.LetterType.Consonant ) );
		}
	}
	
	public void Hide()
	{
		backgroundCube.GetComponent< Renderer >().enabled = false;
		SetLetterVisibility( false );
	}
	
	/// <summary>
	/// Reusable tiles stay on the board and are only reset, while other tiles are removed through
	/// the spawner. Nothing happens without a spawner.
	/// </summary>
	public void Remove()
	{
		if ( letterSpawner != null )
		{
			if ( type != Type.Reusable )
			{
				letterSpawner.RemoveLetter( x, y );
			}
			else
			{
				Reset();
			}
		}
	}

    protected override void BoxHit()
    {
		if ( hitEffect != null )
		{
        	hitEffect.Play();
		}
    }

    /// <summary>
    /// Clears canDestroy so that FixedUpdate holds removal until the destroy effect stops playing.
    /// </summary>
    protected override void BoxDestroy()
    {
		if ( destroyedEffect != null )
		{
			destroyedEffect.Play();
		    canDestroy = false;
		}
    }
	
	/// <summary>
	/// Clears the selection flags and restores the cached texture so the tile can be picked in a
	/// later drag.
	/// </summary>
	public void Reset()
	{
		isClicked = false;
		isInUse = false;
		letterText.text = letter.ToString();
		backgroundCube.GetComponent< Renderer >().material.mainTexture = cubeTexture;
	}
	
	public override string GetSymbol()
	{
		return letter.ToString();
	}
}
