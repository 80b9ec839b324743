/*
 * Runs the tutorial overlay. playInstruction activates it and spawns a named prefab from Resources
 * as a child at the given position. It also fills the speech box and places the guide figure left
 * or right, facing the matching way. The spawned object is the single current target. The
 * addListener methods attach a callback from the calling scene controller to its Button, and hide
 * destroys it. The chevron methods point at the target. hideTempObject and showTempObject toggle
 * the target together with the dark backdrop. Awake deactivates the overlay until playInstruction
 * runs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class IntructionController : MonoBehaviour
{
    /// <summary>
    /// Latest spawned target. Each addListener method needs playInstruction to have run and the
    /// prefab to carry a Button; otherwise GetComponent returns null and AddListener throws.
    /// </summary>
    GameObject tempObject;
    GameObject darkLayer;
    public GameObject emptySlot;
    /// <summary>
    /// Tracks facing, so the 180-degree turn is applied only when the side changes; two turns
    /// restore the original.
    /// </summary>
    bool arjunLookingRight = true;
    GameObject arjun;
    /// <summary>
    /// Lookup tables keyed by prefab name. Nothing reads them.
    /// </summary>
    private static Dictionary<string, int> imageSize = new Dictionary<string, int>() {
        {"ResultXp", 400 },{"ButtonTropy",367 },{"SummonButton",338*9},
        {"ButtonQuest", 157 * 4}, {"QuestIcon",200  }, {"CoinIcon",108 }, {"HealthIcon",108 }, {"PowerIcon",108 },
        {"DeckValue",108  }, {"DeckButton",305*5 },{"ButtonTeam",171*9 },{"ButtonBattle",365*3  },{"ButtonSummon",339*9 }
    };

    private static Dictionary<string, int> xPos = new Dictionary<string, int>() {
        {"ResultXp", 820 }, {"ButtonTropy", 1072 }, { "SummonButton", 18 *9 },{"ButtonQuest",1188-(157*2) },{"QuestIcon",1477-(200/2) },
        {"ButtonSummon",845},{"ButtonTeam",-600},{"ButtonBattle",643}, {"DeckButton",1843}

    };

    void Awake()
    {
        this.gameObject.SetActive(false);
        emptySlot = this.transform.Find("EmptySlot").gameObject;
        darkLayer = this.transform.Find("Darken").gameObject;
        arjun = this.transform.Find("Arjun").gameObject;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void hide()
    {
        this.gameObject.SetActive(false);
        arjun.SetActive(true);
        // Destroying the target also drops any listeners added to it. The figure is re-enabled for
        // the next step.
        Destroy(tempObject);
    }

    //hard coding lots of stuff for now
    public void playInstruction(string prefabName, Vector3 ctaPos, bool arjunRight, Vector2 speechBoxPos, Vector2 speechDim, string textContent)
    {
        this.gameObject.SetActive(true);
        // Parenting with worldPositionStays false keeps ctaPos as the prefab's local position
        // inside the overlay.
        GameObject prefabReferrence = Instantiate(Resources.Load("Prefabs/" + prefabName), ctaPos, Quaternion.identity) as GameObject;
        prefabReferrence.transform.SetParent(this.transform, false);

        this.transform.Find("SpeechBox").localPosition = speechBoxPos;
        this.transform.Find("SpeechBox").GetComponent<RectTransform>().sizeDelta = speechDim;
        this.transform.Find("SpeechBox/Content").GetComponent<Text>().text = textContent;
        this.transform.Find("SpeechBox/Content").GetComponent<TextTypeController>().replayAnimation();
        

        // Example: a first call with arjunRight true moves the figure to (701, 391), turns it
        // once, and sets the flag false. A second true call only moves it.
        if(arjunRight) {
            this.transform.Find("Arjun").localPosition = new Vector2(701, 391);
            if(arjunLookingRight) {
                this.transform.Find("Arjun").Rotate(0, 180, 0);
                arjunLookingRight = false;
            }
        }
        else {
            this.transform.Find("Arjun").localPosition = new Vector2(-586, 391);
            if(!arjunLookingRight) {
                this.transform.Find("Arjun").Rotate(0, 180, 0);
                arjunLookingRight = true;
            }
        }
        tempObject = prefabReferrence;
    }

    public void hideArjun() {
        arjun.SetActive(false);
    }

    public void addListenerFromSummonController(SummonController controller)
    {
        Button btn = tempObject.GetComponent<Button>();
        btn.onClick.AddListener(() => { controller.championSummon(); });
    }
    public void addListenerFromMapScene(MapSceneController mapController)
    {
        Button btn = tempObject.GetComponent<Button>();
        btn.onClick.AddListener(() => { mapController.startFirstQuest(); });
    }

    public void addListenerFromDeckController(DeckController controller)
    {
        Button btn = tempObject.GetComponent<Button>();
        btn.onClick.AddListener(() => { controller.closeWhenFtue(); });
    }

    /// <summary>
    /// Any act string other than the two listed attaches nothing.
    /// </summary>
    public void addListenerFromQuestScene(QuestSceneController questController, string act)
    {
        Button btn = tempObject.GetComponent<Button>();
        switch(act) {
            case "FirstTap": btn.onClick.AddListener(() => { questController.ftueQuestButtonClick(); });
                break;
            case "OpenDeck": btn.onClick.AddListener(() => { questController.ftueDeckOpen(); });
                break;
            default: break;
        }
    }

    public void addListenerFromBattleLayer(NewBattleController bController)
    {
        Button btn = tempObject.GetComponent<Button>();
        btn.onClick.AddListener(() => { bController.reportOk(); });
    }

    public void addListenerHomeScene(HomeScreenController controller, string act)
    {
        Button btn = tempObject.GetComponent<Button>();
        switch (act) {
            case "openDeck": btn.onClick.AddListener(() => { controller.openDeck(); });
                break;
            case "openSummon": btn.onClick.AddListener(() => { controller.openSummon(); });
                break;
            default: break;
        }
    }

    /// <summary>
    /// Shows exactly one of the two chevrons and hides the other.
    /// </summary>
    public void setChevronPos(bool singleChevron, Vector2 pos) {
        if(singleChevron) {
            GameObject chev = this.transform.Find("Chevron").gameObject;
            this.transform.Find("DoubleChevron").gameObject.SetActive(false);

            chev.transform.localPosition = pos;
            chev.SetActive(true);
        }
        else {
            GameObject chev = this.transform.Find("DoubleChevron").gameObject;
            chev.transform.localPosition = pos;
            chev.SetActive(true);

            this.transform.Find("Chevron").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only the single chevron turns. The angle is absolute, so 0 undoes the 90 the home scene
    /// applies.
    /// </summary>
    public void rotateChevron(int angle) {
        this.transform.Find("Chevron").rotation = Quaternion.Euler(0, 0, angle);
    }

    public void hideChevron() {
        this.transform.Find("DoubleChevron").gameObject.SetActive(false);
        this.transform.Find("Chevron").gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the target and the backdrop without destroying them; showTempObject brings back the
    /// same object.
    /// </summary>
    public void hideTempObject()
    {
        tempObject.SetActive(false);
        darkLayer.SetActive(false);
    }

    public void showTempObject()
    {
        tempObject.SetActive(true);
        darkLayer.SetActive(true);
    }

}
