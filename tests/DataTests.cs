using System.IO;
using UnityEngine;
using Xunit;

// The rules the jobs rest on in the game's own data classes.
public class DataTests : GameTest {
	[Fact]
	public void HeroEnablesItemsAndMissionsAndTellsUnreadOnes() {
		Hero hero = new Hero();
		Assert.False(hero.items[(int)ItemName.Bo].enabled);
		hero.EnableItem(ItemName.Bo);
		Assert.True(hero.items[1].enabled);
		Assert.True(hero.items[(int)ItemName.Sword].enabled);

		Assert.False(hero.HasUnreadMission());
		hero.EnableMission("theEgg");
		Assert.True(hero.HasUnreadMission());
		hero.missions[1].read = true;
		Assert.False(hero.HasUnreadMission());

		hero.MissionComplete("theBoDojo");
		Mission dojo = System.Array.Find(hero.missions, m => m.name == "theBoDojo");
		Assert.True(dojo.done);
		hero.EnableMission("noSuchMission");
	}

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

	[Fact]
	public void SavesRoundTripAndAnUnreadableSlotIsListedAsNull() {
		SaveLoadManager saves = SaveLoadManager.Get();
		SavedGame.Get().hero.money = 42;
		SavedGame.Get().level = "hub";
		saves.CreateAndSaveNewSlot(false);
		File.WriteAllText(Path.Combine(data, "slot1.sav"), "{ not json");

		SavedGame.current = null;
		Assert.True(saves.LoadSaveDataOnly("slot0.sav"));
		Assert.Equal(42, SavedGame.Get().hero.money);
		Assert.Equal("hub", SavedGame.Get().level);
		Assert.False(saves.LoadSaveDataOnly("slot1.sav"));
		Assert.Equal(42, SavedGame.Get().hero.money);

		var list = saves.GetSaves();
		Assert.Equal(2, list.Count);
		Assert.Equal(42, list[0].hero.money);
		Assert.Null(list[1]);
	}

	[Fact]
	public void GameStateAliasesAreOneState() {
		Assert.Equal(GameManager.GameState.Game, GameManager.GameState.Play);
		Assert.Equal(GameManager.InGameState.Normal, GameManager.InGameState.Play);
		Assert.Equal(ItemName.MagneticGauntlet, ItemName.Manipulator);
		Assert.Equal(ItemName.Fins, ItemName.Siphon);
	}
}
