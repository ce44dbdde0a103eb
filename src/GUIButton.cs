/*
 * Extends Button with an optional transform that is moved down by pressDepth on press and back up
 * on release, plus stay-pressed and toggle modes and a tint taken from the level's fruit or a
 * custom color. In toggle mode, pressing clicks immediately and the mouse-up clicks and releases
 * again. StartTogglePressed shows a button as held without moving the transform or clicking, and
 * while that flag is set MakePressed and both moves are suppressed until the next mouse-up clears
 * it.
 */
using UnityEngine;

public class GUIButton : Button
{
    public Transform objToMoveWithButton;

    /// <summary>
    /// World units the linked transform moves along the y axis for each press or release.
    /// </summary>
    private float pressDepth = 0.13f;

    public bool stayPressed;

    public bool toggleable;

    public bool startPressed;

    public bool colorFromLevel;

    public bool customColorEnabled;

    public bool fixAspect = true;

    private bool pressingDown;

    private bool bStartTogglePressed;

    public Color customColor = Color.white;

    /// <summary>
    /// Fruit whose color was last applied; it starts at None so the first MaybeSetColor always
    /// assigns a color.
    /// </summary>
    private Level.Fruit levelFruit = Level.Fruit.None;

    protected override void Awake()
    {
        base.Awake();
        if (fixAspect && base.GetComponent<AspectFix>() == null)
        {
            gameObject.AddComponent<AspectFix>();
        }
        if (pressedTexture == null)
        {
            Debug.LogWarning("GUIButton without pressed texture! object: " + gameObject.name);
        }
        MaybeSetColor();
    }

    private void Start()
    {
        // Press and release handlers are attached only when a transform to move is assigned.
        soundAtPress = true;
        if (objToMoveWithButton != null)
        {
            pressed += MoveObjDown;
            released += MoveObjUp;
        }
        if (startPressed)
        {
            // For a toggleable button this MakePressed also fires a click at startup.
            MakePressed();
            MoveObjDown();
        }
    }

    protected override void OnEnable()
    {
        // A held button that is not stay-pressed is released when re-enabled, unless it was set by
        // StartTogglePressed.
        if (!stayPressed && heldDown && !bStartTogglePressed)
        {
            MakeNormal();
            MoveObjUp();
        }
    }

    private void MoveObjDown()
    {
        if (!bStartTogglePressed && objToMoveWithButton != null)
        {
            objToMoveWithButton.Translate(0f, 0f - pressDepth, 0f, Space.World);
        }
    }

    private void MoveObjUp()
    {
        // A toggle started pressed was never moved down, so it is not moved up either.
        if (!bStartTogglePressed && objToMoveWithButton != null)
        {
            objToMoveWithButton.Translate(0f, pressDepth, 0f, Space.World);
        }
    }

    protected override void OnMouseUpAsButton()
    {
        if (toggleable)
        {
            if (bStartTogglePressed)
            {
                CallClick();
                ReleaseButton();
                bStartTogglePressed = false;
            }
            else if (!pressingDown)
            {
                CallClick();
                ReleaseButton();
            }
        }
        else if ((stayPressed && !heldDown) || !stayPressed)
        {
            base.OnMouseUpAsButton();
        }
    }

    protected override void OnMouseUp()
    {
        // Toggleable and stay-pressed buttons skip the base mouse-up so they remain pressed after
        // the mouse lifts.
        if (!toggleable && !stayPressed)
        {
            base.OnMouseUp();
        }
        pressingDown = false;
    }

    protected override void MakePressed()
    {
        if (!bStartTogglePressed)
        {
            base.MakePressed();
            if (toggleable)
            {
                pressingDown = true;
                CallClick();
            }
            MaybeSetColor();
        }
    }

    public void StartTogglePressed()
    {
        // Shows the pressed state directly instead of through MakePressed, so no click fires and
        // the transform does not move.
        ForceLoadDefaultTexture();
        bStartTogglePressed = true;
        ForceTexturePressed();
        heldDown = true;
    }

    protected override void MakeNormal()
    {
        base.MakeNormal();
        MaybeSetColor();
    }

    private void MaybeSetColor()
    {
        if (colorFromLevel)
        {
            // Mangosteen is the fallback when no level is loaded.
            Level.Fruit fruit = Level.Fruit.Mangosteen;
            if (CurrentGame.level != null)
            {
                fruit = CurrentGame.level.fruit;
            }
            // The color is reassigned only when the fruit changes, which keeps the per-frame call
            // from Update cheap; a custom color, by contrast, is reassigned on every call.
            if (fruit != levelFruit)
            {
                renderer.material.color = ColorService.GetProfileForFruit(fruit).button;
                levelFruit = fruit;
            }
        }
        else if (customColorEnabled)
        {
            renderer.material.color = customColor;
        }
    }

    private void Update()
    {
        MaybeSetColor();
    }

    public void ReleaseButton()
    {
        MakeNormal();
        TriggerRelease();
    }

    public bool GetPressingDown()
    {
        return pressingDown;
    }
}
