using System.Collections.Generic;

/// <summary>
/// Helper class for traversing through a StrategoBoard, using Breadth-First search </summary>
/// <seealso cref= StrategoBoard </seealso>
public class BoardTraversal
{
    /// <summary>
    /// Boards are 10 by 10; coordinates outside that range throw here.
    /// </summary>
    protected internal bool[][] marked;
    protected internal LinkedList<int[]> queue;
    protected internal int[][] directions;

    public BoardTraversal()
    {
        marked = RectangularArrays.ReturnRectangularBoolArray(10, 10);
        queue = new LinkedList<int[]>();
        directions = StrategoBoard.MoveDirections;
    }

    /// <summary>
    /// Reinitializes all markers in the BoardTraversal, to perform a new traversal again. </summary>
    public virtual void reset()
    {
        // Call before reusing an instance, or the old marks block the new search.
        for(int i = 0; i < marked.Length; i++)
        {
            for(int j = 0; j < marked[i].Length; j++)
            {
                marked[i][j] = false;
            }
        }
        queue.Clear();
    }

    /// <summary>
    /// Checks if a specific field is marked. </summary>
    public virtual bool isMarked(int x, int y)
    {
        return marked[x][y];
    }

    /// <summary>
    /// Marks a specific field </summary>
    /// <param name="x"> x-coord </param>
    /// <param name="y"> y-coord </param>
    /// <param name="marked"> value </param>
    public virtual void setMarked(int x, int y, bool marked)
    {
        this.marked[x][y] = marked;
    }

    /// <summary>
    /// Returns the neighbours for a specific field in the board, if they are accessible field. </summary>
    /// <param name="x"> x-coord, where to search for neighbours </param>
    /// <param name="y"> y-coord, where to search for neighbours </param>
    /// <param name="onlyNonMarked"> false if all neighbours are desired, true if only non-marked neighbours are desired. </param>
    /// <returns> List containing int-arrays for the accessible neighbour fields. </returns>
    public virtual List<int[]> getNeighbours(int x, int y, bool onlyNonMarked)
    {
        return getNeighbours(x, y, onlyNonMarked, false);
    }

    /// <summary>
    /// Returns the neighbours for a specific field in the board, if they are accessible field. </summary>
    /// <param name="x"> x-coord, where to search for neighbours </param>
    /// <param name="y"> y-coord, where to search for neighbours </param>
    /// <param name="onlyNonMarked"> false if all neighbours are desired, true if only non-marked neighbours are desired. </param>
    /// <param name="isScout"> if the detected neighbour is part of a scout move, then not only direct neighbours are taken into actount. </param>
    /// <returns> List containing int-arrays for the accessible neighbour fields. </returns>
    public virtual List<int[]> getNeighbours(int x, int y, bool onlyNonMarked, bool isScout)
    {
        List<int[]> ret = new List<int[]>();
        for(int i = 0; i < 4; i++)
        {
            int otherX = x + directions[i][0];
            int otherY = y + directions[i][1];
            // Marked squares stop a scout ray, and squares behind them are not returned either.
            while(StrategoBoard.isAccessibleField(otherX, otherY) && (!onlyNonMarked || !isMarked(otherX, otherY)))
            {
                ret.Add(new int[] {otherX, otherY});
                if(!isScout)
                {
                    break;
                }
                otherX = otherX + directions[i][0];
                otherY = otherY + directions[i][1];
            }
        }
        return ret;
    }

    /// <summary>
    /// adds a new position to be visited and marks it. </summary>
    /// <param name="x"> x-coord of next visited field </param>
    /// <param name="y"> y-coord of next visited field </param>
    public virtual void addToPositionQueue(int x, int y)
    {
        queue.AddLast(new int[] {x, y});
        // Squares are marked when queued, not when visited, so each square is queued only once.
        marked[x][y] = true;
    }

    /// <summary>
    /// adds a new list of positions to be visited and marks each of them. </summary>
    /// <param name="positions"> list of new positions to be visited </param>
    public virtual void addToPositionQueue(IEnumerable<int[]> positions)
    {
        foreach(int[] i in positions)
        {
            queue.AddLast(i);
            marked[i[0]][i[1]] = true;
        }
    }

    /// <summary>
    /// returns the next position to be visited, or null if the queue is empty </summary>
    public virtual int[] NextPosition
    {
        get
        {
            if(queue.Count == 0)
            {
                return null;
            }
            int[] ret = queue.First.Value;
            queue.RemoveFirst();
            return ret;
        }
    }
}
