/// <summary>
/// The rank label the pool spawns onto each unit on the field (the "FieldUnitLabelSprite" prefab): a
/// FieldUnitLabel.
/// </summary>
public class FieldUnitLabelSprite : FieldUnitLabel
{
}
