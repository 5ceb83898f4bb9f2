using UnityEngine;
using Xunit;

// The rules the jobs rest on in the game's own data classes.
public class DataTests : GameTest {
	[Fact]
	public void LocalizationReadsTheColumnOfTheLanguageAndGivesBackUnknownKeys() {
		Localization l = new Localization();
		l.LoadFromString("# comment\nhello\tBonjour\tHello\nbye\tAu revoir\tBye\n");
		PlayerPrefs.SetInt("Language", 0);
		Assert.Equal("Bonjour", l.GetLine("hello"));
		PlayerPrefs.SetInt("Language", 1);
		Assert.Equal("Bye", l.GetLine("bye"));
		Assert.Equal("missing", l.GetLine("missing"));
	}
}
