/// <summary>
/// A plan that MyStrategoAI.hunterToTargetDistance measures: which squares hold hunters, targets,
/// scouts and protectors, and which squares attackers and defenders may enter.
/// </summary>
public interface IHunterToTargetDistance
{
    bool isTarget(int x, int y);
    bool isScout(int x, int y);
    bool isHunter(int x, int y);
    bool isProtector(int x, int y);
    bool accessibleDefender(int x, int y);
    bool accessibleAttacker(int x, int y);
}
