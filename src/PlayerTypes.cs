/// <summary>
/// Who plays a side: the person on this device, the opponent online, or the computer.
/// </summary>
public enum PlayerTypes
{
	HUMAN,
	ONLINE,
	AI
}
