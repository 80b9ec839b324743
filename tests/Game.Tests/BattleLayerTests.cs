/*
 * Tests the classic BattleController on a hand-built quest scene. build lays out the named objects
 * and panel children, then each test sets the teams and checks the totals and panel labels. It
 * then runs or skips the battle and reads the outcome from the layer's children.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleLayerTests : GameTest
{
    BattleController layer;

    // Quest scene: its audio source, the leader images, and the classic battle layer with three panel slots a side.
    void build()
    {
        add("SceneControllerObject", null, typeof(AudioSource));
        add("CardPlayer", null, typeof(RawImage));
        add("CardEnemy", null, typeof(RawImage));
        GameObject l = add("BattleLayer", null, typeof(Animator));
        foreach (string n in new[] { "Victory", "Defeat", "SkipButton" }) add(n, l);
        foreach (string n in new[] { "WrapperEnemyAttack", "WrapperPlayerAttack" }) add(n, l, typeof(Animator));
        foreach (string s in new[] { "Top", "Bottom" })
            foreach (string c in new[] { "Left", "Middle", "Right" })
            {
                GameObject p = add("Panel" + s + c, l, typeof(Animator));
                // Each panel gets four soldier images with a Dead child each, so the tests can
                // read PanelTopLeft/Soldier1/Dead and whether Soldier3's image is enabled.
                for (int i = 1; i <= 4; i++) add("Dead", add("Soldier" + i, p, typeof(RawImage)));
                add("AttackValue", p, typeof(Text));
                add("HealthValue", p, typeof(Text));
                add("DeadBar", p, typeof(RawImage));
                add("HealthCount", add("HealthBar", p, typeof(RawImage)));
            }
        // Added last because AddComponent may wake the component at once, and its children must
        // already exist by then.
        layer = l.AddComponent<BattleController>();
    }

    /// <summary>
    /// Reads activeSelf, so a child counts as on even when a parent is hidden; a wrong path throws
    /// instead of giving false.
    /// </summary>
    bool on(string path) { return layer.transform.Find(path).gameObject.activeSelf; }
    string text(string path) { return layer.transform.Find(path).GetComponent<Text>().text; }

    [Fact]
    public void BattleAgainstDeck1RunsTurnsUntilVictory()
    {
        startScene(3, build);
        layer.setTeams("player", "deck1");
        Assert.Equal(new[] { 120, 40, 100, 35 }, new[] { layer.getTotalHpTeamA(), layer.getTotalAttackTeamA(), layer.getTotalHpTeamB(), layer.getTotalAttackTeamB() });
        Assert.Equal("100", text("PanelTopLeft/HealthValue"));
        // deck1's 100 HP sits in the top-left panel alone, so TopMiddle stays off and that panel
        // shows fewer than three soldiers.
        Assert.False(on("PanelTopMiddle") || on("PanelBottomRight") || layer.transform.Find("PanelTopLeft/Soldier3").GetComponent<RawImage>().enabled);
        layer.beginBattle();
        stepUntil(() => layer.hasCelebrationBegin());
        Assert.True(on("Victory") && !on("Defeat") && on("PanelTopLeft/Soldier1/Dead"));
        // The player's bottom-left panel ends at 50 of its 120 HP, so it took 70.
        Assert.Equal("0 50", text("PanelTopLeft/HealthValue") + " " + text("PanelBottomLeft/HealthValue"));
        Assert.True(find<AudioSource>("SceneControllerObject").isPlaying);
        noExceptions();
    }

    [Fact]
    public void SkippedBattleAgainstDeck2EndsInDefeatAndManaIsSpentOnlyWhenEnough()
    {
        startScene(3, build);
        GameSystemControl.PlayerData p = GameSystemControl.playerObject;
        layer.setTeams("player", "deck2");
        p.changeMana(p.getMana() - 3, false);
        // Mana is left at 3, which checkMana rejects without spending anything; after adding 2 it
        // accepts the 5 and leaves 1, so a battle costs 4.
        Assert.False(layer.checkMana());
        Assert.Equal(3, p.getMana());
        p.changeMana(2, true);
        Assert.True(layer.checkMana());
        Assert.Equal(1, p.getMana());
        layer.beginBattle();
        layer.skipBattle();
        Assert.False(on("SkipButton"));
        stepUntil(() => layer.hasCelebrationBegin());
        Assert.True(layer.hasCelebrationBegin() && on("Defeat") && !on("Victory") && layer.lastBattleDefeat);
        Assert.Equal("0", text("PanelBottomLeft/HealthValue"));
        noExceptions();
    }

    [Fact]
    public void AllArmiesJoinIntoPanelsOfFourThatTakeTurnsByColumn()
    {
        startScene(3, build);
        GameSystemControl.playerObject.army1 = "panda4star1|tiger3star1|owl2star1|fox2star1";
        GameSystemControl.playerObject.army2 = "crow1star1";
        layer.setTeams("player", "deck2");
        // All four army1 cards share one panel at 360 HP, and the lone crow fills the middle panel
        // at 40 with only its first soldier shown.
        Assert.Equal("360 40", text("PanelBottomLeft/HealthValue") + " " + text("PanelBottomMiddle/HealthValue"));
        Assert.False(on("PanelBottomRight") || layer.transform.Find("PanelBottomMiddle/Soldier2").GetComponent<RawImage>().enabled);
        layer.beginBattle();
        layer.skipBattle();
        stepUntil(() => layer.hasCelebrationBegin());
        // Only the left column fought: the left panel fell from 360 to 295, while the middle one
        // kept its 40.
        Assert.Equal("295 40 0", text("PanelBottomLeft/HealthValue") + " " + text("PanelBottomMiddle/HealthValue") + " " + text("PanelTopLeft/HealthValue"));
        Assert.True(on("Victory"));
        noExceptions();
    }
}
