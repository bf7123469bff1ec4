using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Breadth-first walker over a 10x10 board; visited marks are shared between queued and returned
/// cells, so call reset between walks.
/// </summary>
public class BoardTraversal
{
    /// <summary>
    /// Unit steps along x and y; index order matters because getNeighbours picks them through
    /// lookupTable row 1 unless reversedorder is set.
    /// </summary>
    private static readonly int[][] directions = new int[][] {
        new int[]{ 1, 0 }, new int[] {-1, 0 }, new int[] { 0, 1}, new int[] {0, -1 }
    };
    //0: down, 1: left, 2: up, 3: right
    private static readonly int[][] lookupTable = new int[][]{
        new int[]{2, 3, 0, 1}, new int[]{3, 2, 1, 0}, new int[]{1, 0, 2, 3}, new int[]{0, 1, 3, 2}
    };

    private List<int[]> positionqueue;
    private List<int[]> positionqueue2;
    private int[][] visited;

    public BoardTraversal()
    {
        visited = new int[10][];
        for (int i = 0; i < 10; i++)
        {
            visited[i] = new int[10];
        }
        positionqueue = new List<int[]>(100);
        positionqueue2 = new List<int[]>(100);


    }
    /// <summary>
    /// Dequeues from the front, so cells come out in the order they were added (FIFO). Returns null
    /// once the queue is empty.
    /// </summary>
    public int[] NextPosition
    {
        get
        {
            int[] toReturn = null;
            if (positionqueue.Count != 0)
            {
                toReturn = positionqueue[0];
                positionqueue.RemoveAt(0);
                visited[toReturn[0]][toReturn[1]] = 1;
            }
            return toReturn;
        }
    }

    /// <summary>
    /// Cells off the 0..9 board or already visited are ignored, so a cell is queued at most once
    /// per walk.
    /// </summary>
    public void addToPositionQueue(int x, int y)
    {
        int[] pos = { x, y };
        if (!(x < 0 || y < 0 || x > 9 || y > 9))
        {
            if (visited[x][y] == 0)
            {
                positionqueue.Add(pos);
                visited[x][y] = 1;
            }
        }
    }
    public List<int[]> getNeighbours(int x2, int y2, bool safe) {
        return getNeighbours(x2, y2, safe, false);
    }
    /// <summary>
    /// With safe true, visited cells are still returned and nothing is marked; with safe false,
    /// each returned cell is marked visited.
    /// </summary>
    public List<int[]> getNeighbours(int x2, int y2, bool safe, bool reversedorder)
    {
        if (positionqueue2.Count != 0)
        {
            Debug.Log("fout: nog niet leeg");
        }
        List<int[]> list = new List<int[]>();
        for (int i = 0; i < 4; i++)
        {
            int x, y;
            int j = reversedorder ? i : lookupTable[1][i];
            x = x2 + directions[j][0];
            y = y2 + directions[j][1];
            int[] pos = { x, y };
            if (x >= 0 && y >= 0 && x <= 9 && y <= 9 && (safe || visited[x][y] != 1))
            {
                // Only applies when x2 is between 1 and 9; for x2 = 0 these row checks are skipped
                // entirely.
                if (Math.Abs(5 - x2) < 5)
                {
                    if (y < 3)
                    {
                        if (visited[x][y] != 0)
                        {
                            continue;
                        }
                        else if (StrategoBoard.isSafeField(x, y))
                        {
                            continue;
                        }
                    }
                    else if (y > 6)
                    {
                        if (visited[x][y] != 0)
                        {
                            continue;
                        }
                        else if (StrategoBoard.isSafeField(x, y))
                        {
                            continue;
                        }
                    }
                    else if (y >= 4 && y <= 5)
                    {
                        if (visited[x][y] != 0)
                        {
                            continue;
                        }
                        else if (StrategoBoard.isWaterField(x, y))
                        {
                            continue;
                        }
                    }
                }
                list.Add(pos);
                if (!safe)
                {
                    visited[x][y] = 1;
                }
            }
        }
        return list;
    }


    /// <summary>
    /// Clears marks only for cells still queued; cells already dequeued keep visited = 1, so a walk
    /// must be drained before reset to reuse this instance.
    /// </summary>
    public void reset()
    {
        foreach (int[] pos in positionqueue)
        {
            visited[pos[0]][pos[1]] = 0;
        }
        positionqueue.Clear();
    }

}
