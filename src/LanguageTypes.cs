/// <summary>
/// The languages LanguageManager holds; the first is the default.
/// </summary>
public enum LanguageTypes
{
	English,
	Dutch
}
