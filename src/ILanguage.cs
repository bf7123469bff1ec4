/// <summary>
/// The texts of one language, by key.
/// </summary>
public interface ILanguage
{
	string getText(string key);
}
