/*
 * Starts the game from saved preferences and checks what the profile loads: the data tables, the
 * header texts and bars, stamina and mana regrowth from saved gain times, the army size limit, and
 * a save that a fresh PlayerData reads back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using G = GameSystemControl;

public class ProfileTests : GameTest
{
    /// <summary>
    /// Counts seconds from the Unix epoch shifted by eight hours, the same base as the saved gain
    /// times, as the asserts on PLAYER_LAST_*_GAIN show.
    /// </summary>
    static int now() { return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
    static string text(string path) { return find<Text>(path).text; }

    [Fact]
    public void NewPlayerLoadsTheDataAndShowsTheProfile()
    {
        startGame();
        step();
        Assert.Equal((10, 3, 6, 2, 4, 4), (G.allLevels.Count, G.allAreas.Count, G.allCards.Count, G.allDecks.Count, G.allStories.Count, G.allSummonStats.Count));
        G.Area a = G.allAreas["c1area2"];
        Assert.Equal((6, 3, 35, 15, 4, 1, 5, "wolf2star1", 75, "Anga"), (a.goldPerTap, a.staminaConsumedPerTap, a.totalXp, a.xpPerBattle, a.xpPerTap, a.numOfCardDrops, a.numOfTaps, a.cardBattleRewardOptions, a.goldBattleReward, a.cityName));
        Assert.Equal(8, a.events.Count);
        Assert.Equal(("auto", "battle:x|deck2"), (a.events[6].type, a.events[6].outcome));
        Assert.Equal(("c1", 2, "c2", 1), (G.availableCities["Anga"].cityCode, G.availableCities["Anga"].countQuests, G.availableCities["Kethra"].cityCode, G.availableCities["Kethra"].countQuests));
        Assert.Equal(new[] { "fox2star1", "wolf2star1", "crow1star1" }, G.allDecks["deck2"].cards);
        Assert.Equal(("Stone Giant", 300, 400, 10), (G.allBosses[1].friendlyName, G.allBosses[1].hp, G.gameConfig.costHero, G.allSummonStats["panda4star1"].probChampionSummon));
        // A new player starts with full stamina and mana, at level 1, with 800 gold.
        Assert.Equal(("65/65", "84/84", "1", "800"), (text("ProgressStamina/Value"), text("ProgressMana/Value"), text("Profile/Level"), text("GoldStorage/Value")));
        noExceptions();
    }

    [Fact]
    public void StaminaAndManaRegrowByWholeIntervalsUpToTheCapAndSaveRoundTrips()
    {
        G.scene = "";
        int t = now();
        PlayerPrefs.SetInt("PLAYER_XP", 60);
        // Gain times advance only by whole regrowth intervals, so leftover seconds carry over.
        // Stamina's 45 seconds leave 15, saved as t - 15, with the next point due in about 15
        // seconds. Mana's 95 seconds leave 5, saved as t - 5.
        PlayerPrefs.SetInt("PLAYER_LAST_STAMINA_GAIN", t - 45);
        // Mana starts one below its cap of 88, so after regrowth it is full and the mana timer is
        // gone.
        PlayerPrefs.SetInt("PLAYER_MANA", 87);
        PlayerPrefs.SetInt("PLAYER_LAST_MANA_GAIN", t - 95);
        startGame();
        step();
        Assert.Equal(("1/69", "88/88", "3", "0"), (text("ProgressStamina/Value"), text("ProgressMana/Value"), text("Profile/Level"), text("GoldStorage/Value")));
        Assert.Equal(0.25f, find<Image>("Profile/LevelFiller").fillAmount);
        Assert.Equal(new Vector2(5, 52), find<RectTransform>("ProgressStamina/ProgressFiller/FillerBlock").sizeDelta);
        Assert.Equal(new Vector2(250, 52), find<RectTransform>("ProgressMana/ProgressFiller/FillerBlock").sizeDelta);
        Assert.InRange(text("RegenerateStamina/Message"), "in 14 secs", "in 15 secs");
        Assert.Null(GameObject.Find("RegenerateMana"));
        G.PlayerData p = G.playerObject;
        // The army holds four cards, the starting panda plus three pushed, so a fourth push fails.
        Assert.True(p.pushCardToArmy("owl2star1") && p.pushCardToArmy("fox2star1") && p.pushCardToArmy("crow1star1"));
        Assert.False(p.pushCardToArmy("wolf2star1"));
        PlayerPrefs.SetInt("PLAYER_VISIT", 0);
        // Escape leaves PLAYER_VISIT at 0, while the explicit save below writes visit 1.
        EngineHost.PressKey(KeyCode.Escape);
        step();
        Assert.Equal(0, PlayerPrefs.GetInt("PLAYER_VISIT"));
        p.changeGold(5, true);
        p.savePlayerProceedings();
        // A fresh PlayerData reads back everything savePlayerProceedings wrote.
        G.PlayerData q = new G.PlayerData();
        Assert.Equal((1, 88, 5, 3, 10, "panda4star1|owl2star1|fox2star1|crow1star1", 1), (q.getStamina(), q.getMana(), q.getGold(), q.getLevel(), q.getXp(), q.army1, q.visitNumber));
        Assert.Equal((t - 15, t - 5), (PlayerPrefs.GetInt("PLAYER_LAST_STAMINA_GAIN"), PlayerPrefs.GetInt("PLAYER_LAST_MANA_GAIN")));
        noExceptions();
    }
}
