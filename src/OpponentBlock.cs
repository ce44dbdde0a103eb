/*
 * One block on the opponent's mirrored board, whose background cube gets a random offset and tilt,
 * a faint fruit-tinted look, and changes by block type. SetBlockType and RandomizeCube both record
 * the cube's current texture so Reset can put it back after other code swaps it.
 */
using UnityEngine;

public class OpponentBlock : Block
{
    public Transform backgroundCube;
    public OpponentBoardSpawner blockSpawner;

    public Texture templateTexture;

    public Texture reusableBlockTexture;

    private Texture cubeTexture;

    public enum Type
    {
        Normal,
        Frozen,
        Reusable,
        Hidden,
        Empty
    }

    // Internal.
    private Vector3 basePosition = new Vector3();

    /// <summary>
    /// Starts as Normal, the enum's zero value, so SetBlockType(Normal) on a fresh block returns at
    /// once without recolouring.
    /// </summary>
    private Type type;

    protected override void Start()
    {
        base.Start();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
    }

    /// <summary>
    /// Reading Renderer.material gives this renderer its own material copy, so the tint touches
    /// only this cube; the fruit colour is kept but alpha is forced to 0.2.
    /// </summary>
    private void SetNormalColor()
    {
        backgroundCube.GetComponent<Renderer>().material.mainTexture = templateTexture;
        backgroundCube.GetComponent<Renderer>().material.color = ColorService.GetProfileForFruit(CurrentGame.level.fruit).block;
        backgroundCube.GetComponent<Renderer>().material.color = new Color(backgroundCube.GetComponent<Renderer>().material.color.r, backgroundCube.GetComponent<Renderer>().material.color.g, backgroundCube.GetComponent<Renderer>().material.color.b, 0.2f);
    }

    public void SetBlockType(Type newType)
    {
    	if (type == newType) return;

        if (newType == Type.Frozen)
        {
            // Frozen turns the cube half a turn about y, then shifts it one unit along its own z
            // axis, which now points the other way.
            Vector3 angles = backgroundCube.localEulerAngles;
            angles.y -= 180;
            backgroundCube.localEulerAngles = angles;
            backgroundCube.Translate(new Vector3(0, 0, 1));
        }
        else if (newType == Type.Reusable)
        {
            backgroundCube.GetComponent<Renderer>().material.mainTexture = reusableBlockTexture;
        }
        else if (newType == Type.Normal)
        {
            //Reset the cube.
            if (type == Type.Frozen)
            {
                // Repeating the same turn and shift undoes Frozen, because the second shift runs
                // along the restored z axis, opposite the first.
                Vector3 angles = backgroundCube.localEulerAngles;
                angles.y -= 180;
                backgroundCube.localEulerAngles = angles;
                backgroundCube.Translate(new Vector3(0, 0, 1));
            }
            SetNormalColor();

        }
        else if (newType == Type.Hidden)
        {
            SetNormalColor();
        }
        cubeTexture = backgroundCube.GetComponent<Renderer>().material.mainTexture;
        type = newType;
    }

    public Type GetBlockType()
    {
        return type;
    }

    public void RandomizeCube()
    {
        if (backgroundCube != null)
        {
            // Depth offset between -0.1 and 0.5, tiny sideways jitter, and a yaw of up to 3
            // degrees either way applied to the whole block.
            basePosition.z = Random.Range(-0.1f, 0.5f);
            basePosition.x = Random.Range(-0.01f, 0.01f);
            positionOffset = basePosition;
            transform.localEulerAngles = new Vector3(0, Random.Range(-3f, 3f), 0);

            SetNormalColor();

            cubeTexture = backgroundCube.GetComponent<Renderer>().material.mainTexture;
        }
    }

    public void Hide()
    {
        backgroundCube.GetComponent<Renderer>().enabled = false;
    }

    public void Reset()
    {
        backgroundCube.GetComponent<Renderer>().material.mainTexture = cubeTexture;
    }

    private class Coord
    {
        public int x;
        public int y;

        public Coord(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
