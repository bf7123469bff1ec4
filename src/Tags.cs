/// <summary>
/// Tags the AI puts on an AIPiece: the Guesser tags a piece LOTTO when it attacks an unmoved piece,
/// and LottoDefensePlan looks for that tag.
/// </summary>
public class Tags
{
    public const string LOTTO = "LOTTO";
}
