/*
 * Checks the language texts. The manager in a loaded scene answers from the table of the selected
 * language and switches when another is selected. For every key the game's source uses, both text
 * tables must hold a text, and those texts must carry the same placeholders. Keys are found by
 * scanning the source files with regexes, plus the keys the code builds from parts at run time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// These tests run one after another with the rest of the "Engine" collection.
/// </summary>
[Collection("Engine")]
public class LanguageTests
{
	[Fact]
	public void EveryTextComesFromTheSelectedLanguage()
	{
		Engine.Reset();
		// A scene that holds the manager, loaded again: the manager made first goes with the scene,
		// and the new one takes over.
		Engine.RegisterScene("Languages", () => new GameObject("LanguageManager").AddComponent<LanguageManager>());
		Engine.LoadSceneNow("Languages");
		Engine.LoadSceneNow("Languages");
		LanguageManager manager = LanguageManager.Instance;
		try
		{
			// The instance must be the single manager found in the scene, not the one that went
			// with the first load.
			Assert.True(manager != null && manager == UnityEngine.Object.FindObjectOfType<LanguageManager>());
			Assert.Equal(new EN().getText("VICTORY"), manager.GetText("VICTORY"));
			manager.SetLanguage(LanguageTypes.Dutch);
			Assert.Equal(new NL().getText("VICTORY"), manager.GetText("VICTORY"));
			Assert.NotEqual(new EN().getText("VICTORY"), manager.GetText("VICTORY"));
			// An unknown key comes back as itself. The second test relies on this to spot a
			// missing text.
			Assert.Equal("NO_SUCH_KEY", manager.GetText("NO_SUCH_KEY"));
		}
		finally
		{
			// The default language is restored in finally, so a failing assertion still leaves
			// later tests on it.
			manager.SetLanguage(LanguageTypes.English);
		}
	}

	/// <summary>
	/// The keys are read from the callers in src/, so a key added there without a text fails here.
	/// An unknown key answers itself, so only OK and VS, whose text is the key, are not checked so.
	/// </summary>
	[Fact]
	public void EnglishAndDutchHaveATextForEveryKeyTheCodeUses()
	{
		List<string> keys = CodeKeys();
		// Requiring over 100 keys catches a scan that quietly finds nothing, as when the regexes
		// stop matching the callers.
		Assert.True(keys.Count > 100, "keys found in src/: " + keys.Count);
		// These keys are built at run time from ranks, results and reasons, so the scan cannot see
		// them and they are added by hand.
		for (int rank = 0; rank <= 11; rank++) keys.Add("UNIT_" + rank);
		for (int result = 0; result <= 2; result++) keys.Add("result_" + result);
		foreach (string reason in new[] { "GENERAL", "NO_MOVES" }) keys.Add(reason + "_MP");
		foreach (string reason in new[] { "GENERAL", "FLAG_CAPTURED", "NO_MOVES", "SURRENDER", "TIME_UP", "OPPONENT_LEFT" })
		{
			keys.Add(reason + "_WON");
			keys.Add(reason + "_LOST");
		}
		keys.Add("DRAW_AGREED_MP");

		ILanguage en = new EN(), nl = new NL();
		// A placeholder is a bracketed word. The sorted lists from both texts must match, so a
		// text that drops or renames one fails. For example, "[a] and [b]" against "[b] [a]"
		// passes, but against "[a]" alone it fails.
		Regex placeholder = new Regex(@"\[\w+\]");
		List<string> faults = new List<string>();
		string[] sameAsKey = { "OK", "VS" };
		foreach (string key in keys.Distinct().Except(sameAsKey))
		{
			if (en.getText(key) == key) faults.Add("EN lacks " + key);
			if (nl.getText(key) == key) faults.Add("NL lacks " + key);
			string enHoles = string.Join(",", placeholder.Matches(en.getText(key)).Select(m => m.Value).OrderBy(v => v));
			string nlHoles = string.Join(",", placeholder.Matches(nl.getText(key)).Select(m => m.Value).OrderBy(v => v));
			if (enHoles != nlHoles) faults.Add(key + " placeholders differ: " + enHoles + " / " + nlHoles);
		}
		Assert.Empty(faults);
	}

	static List<string> CodeKeys()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "src", "Game.csproj"))) dir = Path.GetDirectoryName(dir);
		// The first pattern takes a single literal first argument. The second takes two literals:
		// the first two arguments of ShowDefaultMenu, or the second and third of OnRequestSend.
		// The third takes a titleId literal.
		Regex[] calls =
		{
			new Regex(@"(?:GetText|ShowLoader|ShowTextWithIds)\s*\(\s*""(\w+)""\s*[,)]"),
			new Regex(@"(?:ShowDefaultMenu\s*\(|OnRequestSend\([^,]+,)\s*""(\w+)""\s*,\s*""(\w+)"""),
			new Regex(@"string titleId = ""(\w+)"""),
		};
		List<string> keys = new List<string>();
		foreach (string file in Directory.GetFiles(Path.Combine(dir, "src"), "*.cs"))
		{
			string code = File.ReadAllText(file);
			foreach (Regex call in calls)
				foreach (Match m in call.Matches(code))
					for (int g = 1; g < m.Groups.Count; g++)
						if (m.Groups[g].Success) keys.Add(m.Groups[g].Value);
		}
		return keys.Distinct().ToList();
	}
}
