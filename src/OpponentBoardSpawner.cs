/*
 * Builds a copy of the opponent's board from block additions and removals. Init copies cell
 * positions from the LetterSpawner on the same object into a column-by-row grid.
 * CreateOpponentBlock queues additions that Update releases over time, each sliding to the lowest
 * free cell before a block is spawned there, and RemoveOpponentBlock deletes a block and moves
 * everything above it down. Queued drops wait until Init has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OpponentBoardSpawner : MonoBehaviour
{
    public OpponentBlock opponentBlockPrefab;

    /// <summary>
    /// Every spawned block's GameObject, destroyed together by RemoveAllOpponentBlocks.
    /// </summary>
    private List<GameObject> blockList = new List<GameObject>();

    private float oppDepth = 1.6f;

    private LetterSpawner letterSpawner;
    private List<List<LetterSpawner.BlockPosition>> oppLetterColumns;

    private const float areaVertOffset = -1.5f;

    private const float dropDelayBetweenBlocks = 0.3f;

    private struct LetterToDrop
    {
        public int x;
        public int y;
        public bool instant;
        public float scheduledDropTime;
    }

    private Queue<LetterToDrop> dropQueue = new Queue<LetterToDrop>();

    public void RemoveAllOpponentBlocks()
    {
        if (oppLetterColumns != null)
        {
            foreach (List<LetterSpawner.BlockPosition> column in oppLetterColumns)
            {
                foreach (LetterSpawner.BlockPosition position in column)
                {
                    if (position.block != null)
                    {
                        position.block.DestroyBlock();
                        position.block = null;
                    }
                }
            }
        }

        foreach (GameObject obj in blockList)
        {
            Destroy(obj);
        }
        blockList.Clear();

        // Clearing the queue keeps drops scheduled before a reset from appearing after it; the
        // grid itself stays, with empty cells.
        dropQueue.Clear();
    }

    public void Init()
    {
        Debug.Log("Opponent's Board Spawner initialized.");
        //reset info
        if (oppLetterColumns != null)
        {
            foreach (List<LetterSpawner.BlockPosition> column in oppLetterColumns)
            {
                foreach (LetterSpawner.BlockPosition position in column)
                {
                    if (position.block != null)
                    {
                        position.block.DestroyBlock();
                        position.block = null;
                    }
                }
            }
        }
        
        oppLetterColumns = new List<List<LetterSpawner.BlockPosition>>(LetterSpawner.xLetters);

        //letter positions and stuff
        letterSpawner = gameObject.GetComponent<LetterSpawner>();
        for (int c = 0; c < letterSpawner.letterColumns.Count; c++)
        {
            List<LetterSpawner.BlockPosition> column = new List<LetterSpawner.BlockPosition>();
            oppLetterColumns.Add(column);
            // Each column gets one more row than there are columns, so every LetterSpawner column
            // must hold at least that many positions.
            for (int r = 0; r < letterSpawner.letterColumns.Count + 1; r++)
            {
                var opponentPosition = new Vector2(letterSpawner.letterColumns[c][r].position.x, letterSpawner.letterColumns[c][r].position.y);
                LetterSpawner.BlockPosition p = new LetterSpawner.BlockPosition();
                p.position = opponentPosition;
                oppLetterColumns[c].Add(p);
            }
        }
    }

    void Update()
    {
        ProcessDropQueue();
    }

    public void CreateOpponentBlock(int x, int y, bool instant)
    {
        // Add the new block to the drop queue so that it drops after all other previously queued blocks.
        dropQueue.Enqueue(new LetterToDrop{ x = x,
            y = y,
            instant = instant,
            scheduledDropTime = Time.time + (dropQueue.Count + 1) * dropDelayBetweenBlocks });
    }

    private void ProcessDropQueue()
    {
        if (oppLetterColumns == null)
        {
            return;
        }

        // Only the head is tested, so an instant block waits behind a head that is not yet due,
        // while an instant head is released at once.
        while(dropQueue.Count > 0 && (Time.time >= dropQueue.Peek().scheduledDropTime || dropQueue.Peek().instant))
        {
            LetterToDrop letterToDrop = dropQueue.Dequeue();
            // Slides the block down past empty cells to rest on the block below or on row 0; e.g.
            // y 5 over an empty row 4 and a filled row 3 ends at row 4.
            while(
                letterToDrop.y > 0 &&
                oppLetterColumns[letterToDrop.x][letterToDrop.y - 1].block == null)
            {
                letterToDrop.y--;
            }
            CreateOpponentBlockNow(letterToDrop.x, letterToDrop.y, letterToDrop.instant);
        }
    }

    private void CreateOpponentBlockNow(int x, int y, bool instant)
    {
        Vector2 blockWorldPosition = letterSpawner.GetBoardWorldPos(x, y);
        if (oppLetterColumns != null)
        {
            // A block already in the cell is destroyed first so each cell holds one block.
            if (oppLetterColumns[x][y].block != null)
            {
                oppLetterColumns[x][y].block.DestroyBlock();
                oppLetterColumns[x][y].block = null;
            }
            oppLetterColumns[x][y].block = SpawnOne(blockWorldPosition, instant);
            oppLetterColumns[x][y].position = blockWorldPosition;
        }
    }

	public void RemoveOpponentBlock(int x, int y)
	{
        if (oppLetterColumns != null && oppLetterColumns[x][y].block != null)
		{
			oppLetterColumns[x][y].block.DestroyBlock();
			oppLetterColumns[x][y].block = null;
			TriggerFall(x, y);
		}
	}

    private void TriggerFall(int column, int row)
    {
        // Moves each block above the removed row down exactly one cell; removing row 2 moves row 3
        // to 2, then row 4 to 3, so any gap higher up also moves down one row.
        for (int i = row; i < oppLetterColumns[column].Count - 1; i++)
        {
            var block = oppLetterColumns[column][i + 1].block;
            if (block != null)
            {
                var bp = oppLetterColumns[column][i];
                bp.block = block;
                block.y = i;
                block.targetPosition.y = bp.position.y;

                oppLetterColumns[column][i + 1].block = null;
            }
        }
    }

    private OpponentBlock SpawnOne(Vector2 pos, bool instant) //For creating the opponent's blocks
    {
        OpponentBlock newBlock = Instantiate(opponentBlockPrefab);

        blockList.Add(newBlock.gameObject);
        newBlock.blockSpawner = this;
        newBlock.transform.parent = transform;

        // A non-instant block starts at the spawner's top spawn height with its cell as target,
        // while an instant one is placed on its cell directly.
        newBlock.transform.localPosition = new Vector3(pos.x, instant ? pos.y : letterSpawner.areaTopSpawn, oppDepth);
        newBlock.targetPosition = new Vector3(pos.x, pos.y, oppDepth);
        newBlock.transform.localScale = new Vector3(letterSpawner.letterSize, letterSpawner.letterSize, letterSpawner.letterSize);

        newBlock.RandomizeCube();
        return newBlock;
    }
}
