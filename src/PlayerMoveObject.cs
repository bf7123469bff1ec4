/*
 * Holds a move or battle result so MPPlayer can replay it later. battleMove records which
 * constructor filled it, and so which fields carry data.
 */
using UnityEngine;

public class PlayerMoveObject
{
	public Vector2	fromPos;
	public Vector2	toPos;
	public int attacker;
	public int defender;
	public string result;
	public int bufferTimeLeftHuman;
	public int bufferTimeLeftOnline;
    public bool battleMove;
    public int timePerMove;

    /// <summary>
    /// Plain move: attacker, defender and result keep their defaults of 0, 0 and null.
    /// </summary>
    public PlayerMoveObject(Vector2 _fromPos, Vector2 _toPos, 
                            int _timePerMove, int _bufferTimeLeftHuman, int _bufferTimeLeftOnline)
	{
        battleMove = false;
		fromPos = _fromPos;
		toPos = _toPos;
        timePerMove = _timePerMove;
		bufferTimeLeftHuman = _bufferTimeLeftHuman;
		bufferTimeLeftOnline = _bufferTimeLeftOnline;
    }

    public PlayerMoveObject(Vector2 _fromPos, Vector2 _toPos, int _attacker, int _defender, string _result,
                            int _timePerMove, int _bufferTimeLeftHuman, int _bufferTimeLeftOnline)
	{
        // Marks a battle result, so the replay passes attacker, defender and result on.
        battleMove = true;
        fromPos = _fromPos;
		toPos = _toPos;
		attacker = _attacker;
		defender = _defender;
		result = _result;
        timePerMove = _timePerMove;
        bufferTimeLeftHuman = _bufferTimeLeftHuman;
		bufferTimeLeftOnline = _bufferTimeLeftOnline;
	}

    /// <summary>
    /// Leaves every field at its default, including battleMove false.
    /// </summary>
    public PlayerMoveObject()
    {
    }
}
