/// <summary>
/// The colours of the two armies. Move.winner's results share these values (NEITHER a tie, RED
/// the attacker wins, BLUE the defender wins), and PieceValues reads them that way.
/// </summary>
public class StrategoColor
{
    public const int NEITHER = 0;
    public const int RED = 1;
    public const int BLUE = 2;
}
