/// <summary>
/// The two sides as the Guesser counts them: USER is red and OPPONENT blue.
/// </summary>
public class Owner
{
    public const int USER = StrategoColor.RED;
    public const int OPPONENT = StrategoColor.BLUE;
}
