/*
 * Plays the newer squad battles inside a quest with QuestTest's helpers. begin taps the quest and
 * waits for the battle controller. Each test checks the shown stats, then drives the battle to a
 * win, a skip, a loss with retry and retreat, a mid-battle deck change or slow steps. It then
 * reads the rewards and the saved progress.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests : QuestTest
{
    NewBattleController begin(bool tap = true)
    {
        // Without the tap, the caller has already started a battle, as retryBattle does.
        if (tap) quest.onClickQuest(false);
        stepUntil(() => battle() != null);
        // Takes one more step after the controller appears, before the test reads its labels.
        step();
        return battle();
    }

    [Fact]
    public void AWonSquadBattleCreditsTheReportAndTheQuestMovesOn()
    {
        player("c1area1", 5, 2);
        startQuest();
        NewBattleController b = begin();
        Assert.Equal("100", text("StatsLayer/BackgroundSumsEnemy/Hp"));
        Assert.Equal("Grey Wolf", text("EnemyName"));
        Assert.False(on("ArmyLayer/PanelTopMiddle") || on("ArmyLayer/Boss"));
        b.openDeck();
        quest.deckController.close();
        step();
        Transform panel = b.transform.Find("ArmyLayer/PanelBottomLeft");
        // After the deck closes, the single card's 120 HP shows on its panel and as the player's
        // total.
        Assert.Equal(("HP: 120", "120", 1), (panel.Find("HpPanel/Value").GetComponent<Text>().text, text("StatsLayer/BackgroundSumsPlayer/Hp"), panel.Find("Cards").childCount));
        b.startBattle();
        stepUntil(() => on("BattleRewardLayer"), 0.1f, 400);
        Assert.Equal("50", text("GoldIcon/Value"));
        Assert.Equal("10", text("XpIcon/Value"));
        Assert.Equal(855, p.getGold());
        Assert.Equal(13, p.getXp());
        Assert.Equal("HP: 50", text("PanelBottomLeft/HpPanel/Value"));
        Assert.Equal("Fox Runner", text("CardRewardLayer/CardSpace/Cardv2/Name"));
        Assert.Equal("panda4star1|fox2star1", p.army1);
        b.collectCardReward();
        stepUntil(() => on("BattleRewardLayer/CardReward/Cardv2"));
        b.battleReportSeen();
        stepUntil(() => on("CompletionQuestLayer"));
        Assert.Null(battle());
        // The quest has already moved to c1area2 before moveToNextQuest is called.
        Assert.Equal("c1area2", p.currentQuest);
        quest.moveToNextQuest();
        stepUntil(() => !on("CompletionQuestLayer"));
        Assert.Equal(" Bamboo Path ", text("CurrentQuestProgression/Name"));
        stepUntil(() => on("QuestButton"));
        noExceptions();
    }

    [Fact]
    public void ASkippedBossBattleEndsWhenTheBossReachesZeroAndAFullArmySendsTheRewardToTheInventory()
    {
        player("c2area1", 5, 2);
        PlayerPrefs.SetString("PLAYER_ACTIVE_TEAM_1", "panda4star1|panda4star1|tiger3star1|tiger3star1");
        startQuest();
        NewBattleController b = begin();
        Assert.Equal("300", text("StatsLayer/BackgroundSumsEnemy/Hp"));
        b.startBattle();
        Assert.Equal("Stone Giant", text("Boss/BossName"));
        b.skipWholeBattle();
        stepUntil(() => on("BattleRewardLayer"), 0.1f, 40);
        Assert.Equal("HP: 0", text("Boss/BossHp/Value"));
        // The boss is at 0 while the player's panel keeps 380 HP.
        Assert.Equal("HP: 380", text("PanelBottomLeft/HpPanel/Value"));
        Assert.Equal(958, p.getGold());
        // With all four army slots filled, the reward card goes to the inventory.
        Assert.Equal("tiger3star1", p.cardInventoryList);
        b.reportOk();
        // reportOk clears the static team sums, which would otherwise outlive the battle.
        Assert.Equal((0, 0, 0, 0), (NewBattleController.teamASumHp, NewBattleController.teamASumAtk, NewBattleController.teamBSumHp, NewBattleController.teamBSumAtk));
        noExceptions();
    }

    [Fact]
    public void AShortBattleLostAtOnceOffersTheRetryAndARetreatUndoesTheRetriedBattle()
    {
        player("c2area1", 5, 2);
        startQuest(NewBattleController.BATTLE_SHORT);
        NewBattleController b = begin();
        // The short battle shows its own stats layer, without the regular StatsLayer or the enemy
        // side.
        Assert.False(on("StatsLayer") || on("StatsLayerShortBattle/EnemySide"));
        for (int i = 0; i < 2; i++)
        {
            find<Button>("StatsLayerShortBattle/DeckButton").onClick.Invoke();
            quest.deckController.close();
        }
        // Each deck opening logs its own openedDeck event, so two openings give two lines.
        Assert.Equal(2, EngineHost.log.Count(l => l.EndsWith(": openedDeck")));
        b.startBattle();
        stepUntil(() => on("BattleResolveResultLayer"));
        Assert.False(on("BattleResolveResultLayer/Victory"));
        find<Button>("NextButton").onClick.Invoke();
        stepUntil(() => on("BattleButtonAfterDefeat"));
        Assert.Null(battle());
        // The loss leaves 6 completed events, and the retreat after the retry must not change that
        // count.
        Assert.Equal(6, p.currentQuestEventsComplete);
        Assert.Equal(808, p.getGold());
        step();
        quest.retryBattle();
        // The retry starts the battle itself, so begin waits without tapping, and the battle is
        // then abandoned at once.
        begin(false).retreatBattle();
        stepUntil(() => battle() == null);
        Assert.True(battle() == null && on("BattleButtonAfterDefeat") && on("NonFunctionUI"));
        Assert.Equal(6, p.currentQuestEventsComplete);
        Assert.False(on("CompletionQuestLayer"));
        noExceptions();
    }

    [Fact]
    public void ADeckChangeThatFillsAnEmptyArmyMidBattleAddsItsPanel()
    {
        player("c1area1", 5, 2);
        PlayerPrefs.SetInt("PLAYER_XP", 140);
        PlayerPrefs.SetString("PLAYER_CARD_INVENTORY", "crow1star1");
        startQuest();
        NewBattleController b = begin();
        Transform panel = b.transform.Find("ArmyLayer/PanelBottomMiddle");
        Assert.False(panel.gameObject.activeSelf);
        b.openDeck();
        DeckController deck = quest.deckController;
        deck.switchEditingArmy(2);
        step();
        // Drags the first carousel card into slot 1 of the second army while the battle is open.
        DeckTests.drag(deck.transform.Find("CardsCarousel").GetChild(0).Find("CardSlot1/SlotCard").GetChild(0).gameObject, deck.transform.Find("ArmyCards/Slot1"));
        deck.close();
        step();
        // The middle panel appears with the new card's 40 HP, and the player's total rises to 160
        // = 120 + 40.
        Assert.Equal((true, "HP: 40", "160"), (panel.gameObject.activeSelf, panel.Find("HpPanel/Value").GetComponent<Text>().text, text("StatsLayer/BackgroundSumsPlayer/Hp")));
        noExceptions();
    }

    [Fact]
    public void AtALowFrameRateEachHitDrainsInFull()
    {
        player("c2area1", 5, 2);
        startQuest();
        NewBattleController b = begin();
        b.startBattle();
        // With 0.5f passed to stepUntil, the hits must still land in full: the boss ends at 180 HP
        // and the player's panel at 0.
        stepUntil(() => on("CelebrationLayer"), 0.5f);
        Assert.Equal(("HP: 180", "HP: 0"), (text("Boss/BossHp/Value"), text("PanelBottomLeft/HpPanel/Value")));
        noExceptions();
    }
}
