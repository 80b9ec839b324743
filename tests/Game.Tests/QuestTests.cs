/*
 * A base class builds the quest scene (level 3) and its battle layer prefab by hand, placing
 * objects and components at exactly the paths the scene controller looks up. It also seeds the
 * saved player so a chosen quest opens at a chosen point. The tests then tap, step frames until a
 * named object appears, and check stamina, gold, xp, mana, saved progress and which scene loads
 * next.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The quest scene (level 3) and the battle layer prefab it instantiates, as the code looks them up.</summary>
public abstract class QuestTest : GameTest
{
    protected static readonly Type T = typeof(Text), R = typeof(RawImage), A = typeof(Animator);
    /// <summary>
    /// Set inside the startScene callback, so it is only valid after startQuest.
    /// </summary>
    protected QuestSceneController quest;
    protected static GameSystemControl.PlayerData p => GameSystemControl.playerObject;

    /// <summary>
    /// These sums are static and survive between tests, so each test starts them at zero.
    /// </summary>
    protected QuestTest() { NewBattleController.teamASumHp = NewBattleController.teamBSumHp = NewBattleController.teamASumAtk = NewBattleController.teamBSumAtk = 0; }

    /// <summary>Finds or makes each object of path under root (a new root when null), adding the types to the last.</summary>
    protected static GameObject mk(GameObject root, string path, params Type[] types)
    {
        GameObject go = root;
        // Walks the path one name at a time, reusing a child that already exists and adding one
        // that does not. With a null root, the first name becomes a new root object. So mk(g,
        // "CardSpace/Cardv2/Name") followed by mk(g, "CardSpace/Cardv2/Stars") share one CardSpace
        // and one Cardv2.
        foreach (string part in path.Split('/')) go = go?.transform.Find(part)?.gameObject ?? add(part, go);
        // Components go only on the last object, and each call adds them again, so a path should
        // be given its types once.
        foreach (Type type in types) go.AddComponent(type);
        return go;
    }

    static void face(GameObject g)
    {
        // Builds the card face (name, hp, attack and mana texts, a star row and a picture), shared
        // by the card drop and card reward layers.
        foreach (string s in new[] { "Values/HpValue", "Values/AttackValue", "Mana/Value", "Name" }) mk(g, "CardSpace/Cardv2/" + s, T);
        mk(g, "CardSpace/Cardv2/Stars"); mk(g, "CardSpace/Cardv2/CharacterTexture", R);
    }

    /// <summary>The saved player: quest, progress, stamina and mana (their regrowth timed now), tutorials done.</summary>
    protected static void player(string quest, int events, int taps, int stamina = 30)
    {
        // Uses the same second base as the saved gain times; both are set to now, so no regrowth
        // happens while a test runs.
        int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        PlayerPrefs.SetInt("PLAYER_FTUE", 20); PlayerPrefs.SetString("PLAYER_CURRENT_QUEST", quest);
        PlayerPrefs.SetInt("PLAYER_PROGRESS_EVENTS", events); PlayerPrefs.SetInt("PLAYER_PROGRESS", taps);
        PlayerPrefs.SetInt("PLAYER_STAMINA", stamina); PlayerPrefs.SetInt("PLAYER_MANA", 10);
        PlayerPrefs.SetInt("PLAYER_LAST_STAMINA_GAIN", now); PlayerPrefs.SetInt("PLAYER_LAST_MANA_GAIN", now);
        // The scene reads this to pick its quest, so a test can save a different current quest in
        // prefs to replay an older one.
        GameSystemControl.selectedQuest = quest;
    }

    /// <summary>
    /// Built as an asset once per startQuest; the scene gets its NewBattleController as the prefab
    /// to instantiate, and kind sets battleImplementation.
    /// </summary>
    static NewBattleController battlePrefab(int kind) => EngineHost.BuildAsset(() =>
    {
        GameObject b = mk(null, "BattleLayer");
        foreach (string l in new[] { "StatsLayer", "StatsLayerShortBattle" })
            foreach (string s in new[] { "Player", "Enemy" }) { mk(b, l + "/BackgroundSums" + s + "/Hp", T); mk(b, l + "/BackgroundSums" + s + "/Attack", T); mk(b, l + "/Card" + s, R); }
        mk(b, "StatsLayer/CardBorderPlayer/PlayerName", T); mk(b, "StatsLayer/CardBorderEnemy/EnemyName", T);
        mk(b, "StatsLayerShortBattle", A); mk(b, "StatsLayerShortBattle/DeckButton", typeof(Button));
        foreach (string s in new[] { "PlayerSide/StampCards1", "PlayerSide/StampCards2", "EnemySide/StampCards1", "EnemySide/StampCards2" }) mk(b, "StatsLayerShortBattle/" + s + "/CharacterTexture", R);
        // Six army panels, each named after its slot and told that slot through
        // PanelController.location.
        foreach (string s in new[] { "BottomLeft", "BottomMiddle", "BottomRight", "TopLeft", "TopMiddle", "TopRight" })
        {
            GameObject pc = mk(b, "ArmyLayer/Panel" + s, A);
            mk(pc, "HpPanel/ProgressFiller", typeof(Image)); mk(pc, "HpPanel/Value", T); mk(pc, "HpPanel/FloaterHp", T); mk(pc, "Attack/Value", T); mk(pc, "Cards");
            pc.AddComponent<PanelController>().location = s;
        }
        GameObject boss = mk(b, "ArmyLayer/Boss", A);
        mk(boss, "BossHp/BossFiller", typeof(Image)); mk(boss, "BossHp/Value", T); mk(boss, "FloaterHp", T); mk(boss, "BossTexture", R); mk(boss, "BossName", T);
        boss.AddComponent<BossController>();
        mk(b, "BattleRewardLayer/Result/GoldIcon/Value", T); mk(b, "BattleRewardLayer/Result/XpIcon/Value", T); mk(b, "BattleRewardLayer/CardReward");
        face(mk(b, "CardRewardLayer", A));
        mk(b, "CelebrationLayer", A); mk(b, "EffectPanelHitting"); mk(b, "EffectPanelDamage"); mk(b, "SkipButton");
        mk(b, "BattleResolveResultLayer/Defeat/CardPlayer", R); mk(b, "BattleResolveResultLayer/Victory/CardPlayer", R); mk(b, "BattleResolveResultLayer/NextButton", typeof(Button));
        NewBattleController nb = b.AddComponent<NewBattleController>();
        nb.battleImplementation = kind;
        return b;
    }).GetComponent<NewBattleController>();

    /// <summary>Registers the prefabs, then starts the game and loads the quest scene with a battle layer of the given kind.</summary>
    protected void startQuest(int kind = 1)
    {
        // One star prefab serves both the resource lookup and the starPrefab fields below.
        GameObject star = EngineHost.BuildAsset(() => mk(null, "Star"));
        EngineHost.RegisterResource("Prefabs/Star", star);
        foreach (string c in new[] { "NormalCardPrefab", "StampCards" })
            EngineHost.RegisterResource("Prefabs/" + c, EngineHost.BuildAsset(() => { GameObject g = mk(null, c); mk(g, "CharacterTexture", R); mk(g, "Stars"); return g; }));
        NewBattleController prefab = battlePrefab(kind);
        startScene(3, () =>
        {
            GameObject cam = mk(null, "Camera", typeof(Camera), typeof(GameController));
            // z 11 is the start the first test measures from: an explore tap moves the camera past
            // 16 and the bush, placed at 14, past 80.
            cam.tag = "MainCamera"; cam.transform.position = new Vector3(0, 0, 11);
            GameObject q = mk(null, "Quest", typeof(AudioSource));
            mk(q, "CurrentQuestProgression/Value", T); mk(q, "CurrentQuestProgression/ProgressFiller/FillerBlock"); mk(q, "CurrentQuestProgression/ProgressFiller/FillerStart"); mk(q, "CurrentQuestProgression/Name", T);
            // With hasStart set, FillerStart is absent at 0% and present after the first tap, as
            // the first test checks.
            mk(q, "CurrentQuestProgression", typeof(ProgressController), typeof(QuestTicketController), A).GetComponent<ProgressController>().hasStart = true;
            foreach (string s in new[] { "DiscoverXp/", "DiscoverXpStamina/" }) { mk(q, s + "XpImage/ValueXp", T); mk(q, s + "goldImage/ValueGold", T); }
            mk(q, "DiscoverXpStamina/StaminaImage/ValueStamina", T);
            mk(q, "DiscoverMana/ManaImage/ValueMana", T);
            mk(q, "NonFunctionUI/BackButton"); mk(q, "NonFunctionUI/CardsDiscovered/questionMark1", R); mk(q, "NonFunctionUI/CardsDiscovered/questionMark2", R);
            mk(q, "EnemyAttack"); mk(q, "DeckButton", A); mk(q, "CompletionQuestLayer"); mk(q, "LevelUp/LevelNumber", T); mk(q, "QuestButton"); mk(q, "BattleButtonAfterDefeat");
            GameObject drop = mk(q, "CardDropping", A);
            face(drop);
            drop.AddComponent<CardDroppingController>().starPrefab = star;
            GameObject d = mk(q, "Dialogue");
            mk(d, "Narrator1", A, R); mk(d, "Narrator2", A, R); mk(d, "Narration", T); mk(d, "DialogueContentWrapper/NarratorName", T); mk(d, "Next");
            DeckController deck = DeckTests.buildDeck(cam.GetComponent<GameController>());
            mk(null, "CameraReference").tag = "CameraReference";
            mk(null, "Bush", typeof(BushController)).transform.position = new Vector3(0, 0, 14);
            GameObject modal = mk(null, "Modal");
            mk(modal, "ActionButton", typeof(Button)); mk(modal, "ModalMessage", T);
            quest = q.AddComponent<QuestSceneController>();
            quest.gameController = cam.GetComponent<GameController>();
            quest.modal = modal.AddComponent<ModalController>();
            quest.overlay = mk(null, "Overlay", typeof(OverlayController)).GetComponent<OverlayController>();
            quest.questSoundSource = q.GetComponent<AudioSource>();
            quest.narrationSystem = d.AddComponent<DialogueSystem>();
            quest.battleLayerPrefab = prefab;
            quest.starPrefab = star;
            quest.deckController = deck;
        });
    }

    protected static string text(string path) => find<Text>(path).text;
    protected static bool on(string path) => GameObject.Find(path) != null;
    /// <summary>
    /// Returns null until the quest scene has instantiated a battle layer.
    /// </summary>
    protected static NewBattleController battle() => GameObject.Find("BattleLayer(Clone)")?.GetComponent<NewBattleController>();
}

public class QuestTests : QuestTest
{
    [Fact]
    public void ExploreTapsShowAndCreditTheirFindsRunTheAutoEventsAndBackSaves()
    {
        // Starts c1area1 from the beginning with 30 stamina; a tap costs 2 at once.
        player("c1area1", 0, 0);
        startQuest();
        Assert.False(on("FillerStart"));
        quest.onClickQuest(false);
        Assert.Equal(28, p.getStamina());
        stepUntil(() => on("DiscoverXp"));
        // c1area1 pays 3 xp and 5 gold per tap; gold reaches 805 only after the find has been
        // shown.
        Assert.Equal("+ 3", text("DiscoverXp/XpImage/ValueXp"));
        Assert.Equal("+ 5", text("DiscoverXp/goldImage/ValueGold"));
        Assert.True(find<Camera>("Camera").transform.position.z > 16 && GameObject.Find("Bush").transform.position.z > 80);
        stepUntil(() => on("Dialogue/Next"));
        Assert.Equal(805, p.getGold());
        Assert.Equal(3, p.getXp());
        // After one tap, progress reads 33% and the auto events behind it open the Guide's
        // dialogue with the normal UI hidden.
        Assert.Equal("33%", text("CurrentQuestProgression/Value"));
        Assert.True(on("FillerStart"));
        Assert.False(on("NonFunctionUI"));
        Assert.Equal("Guide", text("NarratorName"));
        quest.narrationSystem.nextDialogue();
        stepUntil(() => on("Dialogue/Next"));
        Assert.Equal("Gather friends and keep walking.", text("Dialogue/Narration"));
        quest.narrationSystem.nextDialogue();
        stepUntil(() => on("QuestButton") && on("NonFunctionUI"));
        Assert.False(on("Dialogue"));
        Assert.Equal("28/65", text("ProgressStamina/Value"));

        // The second tap gives back 2 stamina and drops a card, which joins the army, counts as
        // found and fills the first question mark.
        int found = p.foundCards;
        quest.onClickQuest(false);
        stepUntil(() => on("DiscoverXpStamina"));
        Assert.Equal("+ 2", text("StaminaImage/ValueStamina"));
        stepUntil(() => on("CardDropping"));
        Assert.Equal("Tiger Scout", text("CardDropping/CardSpace/Cardv2/Name"));
        Assert.Equal("panda4star1|tiger3star1", p.army1);
        Assert.Equal(found + 1, p.foundCards);
        Assert.Equal("ei_small_tiger", find<RawImage>("questionMark1").texture.name);
        Assert.False(on("questionMark2"));
        Assert.Equal(28, p.getStamina());
        // The dropped card stays, and mana waits, through 30 frames until exitCardToReward is
        // called; only then does the 5 mana find show and get credited.
        step(30);
        Assert.True(on("CardDropping") && p.getMana() == 10);
        find<CardDroppingController>("CardDropping").exitCardToReward();
        stepUntil(() => on("DiscoverMana"));
        Assert.Equal("+ 5", text("ValueMana"));
        Assert.False(on("CardDropping"));
        stepUntil(() => p.getMana() == 15);
        // Escape saves and returns to the map (level 2) with 5 events and 2 taps done.
        EngineHost.PressKey(KeyCode.Escape);
        step();
        Assert.Equal(2, Application.loadedLevel);
        Assert.Equal(5, PlayerPrefs.GetInt("PLAYER_PROGRESS_EVENTS"));
        Assert.Equal(2, PlayerPrefs.GetInt("PLAYER_PROGRESS"));
        noExceptions();
    }

    [Fact]
    public void TooLittleStaminaSpendsNothingARevisitHalvesRewardsAndALevelUpShowsItsLayer()
    {
        // Only 1 stamina, and c1area1 is replayed while the saved current quest is already
        // c1area2.
        player("c1area1", 0, 0, 1);
        PlayerPrefs.SetString("PLAYER_CURRENT_QUEST", "c1area2");
        PlayerPrefs.SetInt("PLAYER_XP", 19);
        startQuest();
        quest.onClickQuest(false);
        // The refused tap shows the modal and spends nothing.
        Assert.Equal("Not enough stamina. Come back later.", text("Modal/ModalMessage"));
        Assert.Equal(1, p.getStamina());
        p.changeStamina(9, true);
        quest.onClickQuest(false);
        stepUntil(() => on("DiscoverXp"));
        // A replay halves the per-tap rewards with integer division: 3 xp gives 1 and 5 gold gives
        // 2.
        Assert.Equal("+ 1", text("DiscoverXp/XpImage/ValueXp"));
        Assert.Equal("+ 2", text("DiscoverXp/goldImage/ValueGold"));
        stepUntil(() => on("LevelUp"));
        // 19 xp plus 1 reaches level 2, which refills stamina to its limit.
        Assert.Equal("2", text("LevelUp/LevelNumber"));
        Assert.Equal(802, p.getGold());
        Assert.Equal(p.getStaminaLimit(), p.getStamina());
        // The replayed quest reads 100%, and its event and completion counts stay at 0.
        Assert.Equal("100%", text("CurrentQuestProgression/Value"));
        Assert.Equal(0, p.currentQuestEventsComplete + p.currentQuestCompletions);
        step(30);
        Assert.False(on("Dialogue"));
        quest.okLevelUp();
        stepUntil(() => on("Dialogue/Next"));
        Assert.False(on("LevelUp"));
        noExceptions();
    }

    [Fact]
    public void SavedProgressOnAnAutoEventRunsItsChainAtOnceAndPastTheEndCompletesTheQuest()
    {
        // Saved at 1 event and 1 tap, the scene runs the pending auto event chain at once without
        // a tap, leaving 2 events complete.
        player("c1area1", 1, 1);
        startQuest();
        stepUntil(() => on("Dialogue/Next"));
        Assert.Equal("Guide", text("NarratorName"));
        Assert.Equal(2, p.currentQuestEventsComplete);
        // Events past the end make the next load of level 3 complete the quest and move on to
        // c1area2.
        p.currentQuestEventsComplete = 7;
        Application.LoadLevel(3);
        step(2);
        Assert.True(on("CompletionQuestLayer"));
        Assert.Equal("c1area2", p.currentQuest);
        noExceptions();
    }

    [Fact]
    public void ATapWhileTheQueueRunsStartsNoSecondQueue()
    {
        player("c1area2", 3, 2);
        startQuest();
        quest.onClickQuest(false);
        stepUntil(() => on("CardDropping"));
        find<CardDroppingController>("CardDropping").exitCardToReward();
        // Each queue run writes one RUNNING QUEUE log line, so the count shows how many queues
        // started.
        Func<int> queues = () => EngineHost.log.Count(l => l == "RUNNING QUEUE");
        int before = queues();
        stepUntil(() => queues() > before);
        // A tap while that queue runs must add no second line over 20 frames.
        quest.onClickQuest(false);
        step(20);
        Assert.Equal(before + 1, queues());
        noExceptions();
    }

    [Fact]
    public void TheLastTapCompletesTheQuestAndTheNextCityGoesBackToTheMap()
    {
        // c1area2 at 7 events and 4 of its 5 taps, so the next tap is its last.
        player("c1area2", 7, 4);
        startQuest();
        quest.onClickQuest(false);
        stepUntil(() => on("CompletionQuestLayer"));
        // c2area1 belongs to the next city, so the map is told newCity and the ticket plays its
        // completed animation.
        Assert.Equal("c2area1", p.currentQuest);
        Assert.Equal("newCity", GameSystemControl.comingBackShow);
        Assert.Contains("ticketCompleted", find<Animator>("CurrentQuestProgression").played);
        Assert.False(on("QuestButton"));
        // The quest button is hidden; moveToNextQuest returns to the map a frame later.
        quest.moveToNextQuest();
        step();
        Assert.Equal(2, Application.loadedLevel);
        noExceptions();
    }
}
