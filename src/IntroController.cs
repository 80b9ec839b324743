/*
 * Plays the intro story as three narration screens, then a card explanation, then loads scene 1.
 * Awake fills the list and shows the first entry. Update unblocks taps once the text typing
 * animation finishes and shows the tap arrow. moveNext then shows the next narration, reveals the
 * card layer, or, on a tap while that layer is visible, calls moveToLobby. Each step pushes a
 * named event to the game controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IntroController : MonoBehaviour {
    public GameController gameController;
    GameObject cardExplainLayer;
    GameObject narratorLayer;
    /// <summary>
    /// One story screen: the art name under Resources/NarrationArt and the text typed over it.
    /// </summary>
    public class Narration {
        public string background { get; set; }
        public string narrationText { get; set; }
    }

    List<Narration> narrationList;
    /// <summary>
    /// Index of the next narration to show, not the current one, because every read post-increments
    /// it.
    /// </summary>
    int activeNarration;
    TextTypeController narrationTextController;
    GameObject tapArrow;
    /// <summary>
    /// Starts true, so taps are ignored until the first text has finished typing.
    /// </summary>
    bool blockTap = true;

    void Awake() {
        narrationList = new List<Narration>();
        cardExplainLayer = GameObject.Find("CardExplainLayer");
        narratorLayer = GameObject.Find("NarratorLayer");
        // Hidden at start; its visibility later tells moveNext which of the two final taps is
        // happening.
        cardExplainLayer.SetActive(false);
        tapArrow = this.transform.Find("Dialogue/Arrow").gameObject;
        narrationTextController = this.transform.Find("Dialogue/DialogueContent").GetComponent<TextTypeController>();

        narrationList.Add(new Narration { background = "Narration1", narrationText = "The land is in a state of turmoil. "});
        narrationList.Add(new Narration { background = "Narration2", narrationText = "Brother is fighting brother over land and power. " });
        narrationList.Add(new Narration { background = "Narration3", narrationText = "You have to build a strong army of warriors to join the great war. Meet your first warrior: Mahanayak. " });
        //set the first narration
        setNarrationValue(narrationList[activeNarration++]);
        gameController.pushEvent("FTUE-intro-dialogue"+ activeNarration +"-loaded");
	}

    // Use this for initialization
    void Start() {
        tapArrow.SetActive(false);
        Debug.Log("IntroController START Called");
    }

    // Update is called once per frame
    void Update()
    {
        if(blockTap && !narrationTextController.activeTextAnimation) {
            tapArrow.SetActive(true);
            blockTap = false;
        }
    }

    public void moveNext()
    {
        Debug.Log("Move next tapped!");
        if(!blockTap) {
            // After the third narration the index is 3. The first tap reveals the card layer; the
            // next tap loads the lobby.
            if(activeNarration > 2) {/*enough of narration, moving to explaining card*/
                if(cardExplainLayer.activeInHierarchy) {
                    moveToLobby();
                }
                else {
                    Debug.Log("NARRATION OVER - DO ANYTHING YOU WANT!");
                    cardExplainLayer.SetActive(true);
                    gameController.pushEvent("FTUE-cardDetailsLoaded");
                }
            }
            else {/*repeat narration*/
                // Example: with the index at 1, this sends okBtn-1 and dialogue2-loaded, shows
                // entry 1, and leaves the index at 2.
                gameController.pushEvent("FTUE-intro-okBtn-"+activeNarration );
                gameController.pushEvent("FTUE-intro-dialogue" + (activeNarration+1) + "-loaded");
                setNarrationValue(narrationList[activeNarration++]);
                tapArrow.SetActive(false);
                // Re-blocks taps until Update sees the new text finish typing.
                blockTap = true;
            }
        }
    }
    public void moveToLobby()
    {
        gameController.pushEvent("FTUE-cardExplained");
        Application.LoadLevel(1);
    }

    void setNarrationValue(Narration narration)
    {
        // Swaps the background art and text, then restarts typing, so Update's check sees an
        // active animation again.
        this.transform.Find("StoryBackground").GetComponent<RawImage>().texture = Resources.Load("NarrationArt/"+narration.background) as Texture;
        this.transform.Find("Dialogue/DialogueContent").GetComponent<Text>().text = narration.narrationText;
        narrationTextController.replayAnimation();
    }
}
