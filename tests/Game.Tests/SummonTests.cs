/*
 * Opens the summon layer from the lobby scene (level 1, built by LobbyTests) and checks champion
 * summons. It covers the gold spent, the card shown and where that card is kept, the refusal when
 * gold is short, and the tutorial step a summon advances.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SummonTests : GameTest
{
    /// <summary>
    /// openSummon creates the layer, which can only be found after a frame.
    /// </summary>
    static SummonController open()
    {
        find<HomeScreenController>("MainBackground").openSummon();
        step();
        return find<SummonController>("SummonLayer");
    }

    static GameSystemControl.PlayerData player { get { return GameSystemControl.playerObject; } }

    [Fact]
    public void ChampionSummonSpendsGoldShowsTheCardAndAddsItToTheArmy()
    {
        PlayerPrefs.SetInt("PLAYER_FTUE", 9);
        startScene(1, LobbyTests.Build);
        // A champion summon costs 400 of the starting 800 gold and places the card second in the
        // army, after the panda.
        open().championSummon();
        string card = player.army1.Split('|')[1];
        Assert.True(GameSystemControl.allSummonStats.ContainsKey(card));
        Assert.Equal(400, player.getGold());
        Assert.Equal("400", find<Text>("GoldStorage/Value").text);
        Assert.Equal(GameSystemControl.allCards[card].friendlyName, find<Text>("CardDrop/CardSpace/Cardv2/Name").text);
        Assert.Equal(GameSystemControl.allCards[card].stars, find<Transform>("Cardv2/Stars").childCount);
        // The card stays until exitCardToReward; 12 frames later the summon layer is gone and the
        // army is saved.
        find<CardDroppingController>("SummonLayer/CardDrop").exitCardToReward();
        step(12);
        Assert.Null(GameObject.Find("SummonLayer"));
        Assert.Equal("panda4star1|" + card, PlayerPrefs.GetString("PLAYER_ACTIVE_TEAM_1"));
        noExceptions();
    }

    [Fact]
    public void FullArmyTakesNoCardAndTooLittleGoldSpendsNothingAndShowsTheModal()
    {
        PlayerPrefs.SetInt("PLAYER_FTUE", 9);
        // The army is already full at four cards, so summoned cards go to the inventory only.
        PlayerPrefs.SetString("PLAYER_ACTIVE_TEAM_1", "panda4star1|owl2star1|fox2star1|wolf2star1");
        startScene(1, LobbyTests.Build);
        SummonController summon = open();
        summon.championSummon();
        summon.championSummon();
        step();
        // Two summons use all 800 gold; the card face shown matches the inventory's second entry.
        Assert.Equal(GameSystemControl.allCards[player.cardInventoryList.Split('|')[1]].stars, find<Transform>("Cardv2/Stars").childCount);
        Assert.Equal(0, player.getGold());
        Assert.Equal("panda4star1|owl2star1|fox2star1|wolf2star1", player.army1);
        Assert.Equal(2, player.cardInventoryList.Split('|').Count(GameSystemControl.allSummonStats.ContainsKey));
        // 399 is one short of the cost, so the third summon is refused with the modal and overlay,
        // and nothing is spent.
        player.changeGold(399, true);
        summon.championSummon();
        Assert.Equal(399, player.getGold());
        Assert.Equal(2, player.cardInventoryList.Split('|').Length);
        Assert.Equal("Not enough gold.", find<Text>("Modal/ModalMessage").text);
        Assert.NotNull(GameObject.Find("Overlay"));
        // closeOverlay removes both the modal and the overlay.
        find<HomeScreenController>("MainBackground").closeOverlay();
        Assert.Null(GameObject.Find("Modal") ?? GameObject.Find("Overlay"));
        noExceptions();
    }

    [Fact]
    public void TutorialSummonMovesTheProceedingOnToTheDeckStep()
    {
        // At FTUE 5 the lobby reports step 6 and shows the summon tutorial buttons; the tutorial
        // summon moves it to 7 and still charges 400.
        PlayerPrefs.SetInt("PLAYER_FTUE", 5);
        startScene(1, LobbyTests.Build);
        Assert.Equal(6, GameSystemControl.checkFTUEProceedings());
        find<Button>("InstructionLayer/ButtonSummon(Clone)").onClick.Invoke();
        step();
        find<Button>("InstructionLayer/SummonButton(Clone)").onClick.Invoke();
        Assert.Equal(7, GameSystemControl.checkFTUEProceedings());
        Assert.Equal(400, player.getGold());
        // Once the card leaves, step 8 is saved and the deck tutorial button appears in the same
        // scene.
        find<CardDroppingController>("SummonLayer/CardDrop").exitCardToReward();
        step(12);
        Assert.Equal(1, Application.loadedLevel);
        Assert.Equal(8, PlayerPrefs.GetInt("PLAYER_FTUE"));
        Assert.NotNull(GameObject.Find("InstructionLayer/DeckButton(Clone)"));
        noExceptions();
    }
}
