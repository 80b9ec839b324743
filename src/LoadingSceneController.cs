/*
 * Acts as a loading screen. The Start coroutine fetches JSON from pingUrl and clears the
 * connection flag only when activeMetas[0].pingtester equals 1; otherwise it shows a reconnect
 * modal. Update then grows the progress bar over loadingTime seconds. After that it loads scene 1
 * for returning players and scene 4 for first visits. reconnectInternet reloads this scene to
 * retry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class LoadingSceneController : MonoBehaviour
{

    public float loadingTime;
    public string pingUrl = "https://api.myjson.com/bins/382t2";
    private float stateTime;
    JsonData jsonData;
    public Text loadingMessage;
    public Text modalText;
    public GameController gameController;
    public ModalController modal;

    private float speedOfLoading;
    private RectTransform loadingProgress;
    /// <summary>
    /// Starts true, so Update neither fills the bar nor changes scene while the request is pending
    /// or after it fails.
    /// </summary>
    private bool internetConnectionProblem = true;
    private int LOADER_MAX_LENGTH = 1052;
    private int LOADER_MIN_LENGTH = 195;
    // Use this for initialization
    IEnumerator Start()
    {

        //check fonnection, load data
        WWW www = new WWW(pingUrl);
        yield return www;
        if(www.error == null) {
            jsonData = JsonMapper.ToObject(www.data);
            if(jsonData["activeMetas"][0]["pingtester"].Equals(1)) {
                loadingMessage.text = "Sharpening swords...";
                internetConnectionProblem = false;
            }
            else {
                loadingMessage.text = "Problem ";
                modal.show("Problem connecting with internet. Reconnect.");
                modalText.text = "Reconnect";
            }
        }
        else {
            Debug.Log("ERROR: " + www.error);
            loadingMessage.text = "No internet connection. Trying to connect.";
            modal.show("Problem connecting with internet. Reconnect.");
            modalText.text = "Reconnect";
        }
        
        // Example: with loadingTime 2, the fill speed is (1052 - 195) / 2 = 428.5 width units per
        // second.
        speedOfLoading = (LOADER_MAX_LENGTH - LOADER_MIN_LENGTH) / loadingTime;
        loadingProgress = GameObject.Find("LoadingLayer/BaseLoadingProgress/Filler").GetComponent<RectTransform>();
        Screen.sleepTimeout = SleepTimeout.NeverSleep ;
    }

    // Update is called once per frame
    void Update()
    {
        // stateTime accumulates from the first Update, including time spent waiting for the
        // request, so the bar can appear already partly filled.
        if(stateTime > loadingTime && !internetConnectionProblem) {
            //load the next scene
            int currentPlayer = PlayerPrefs.GetInt("PLAYER_VISIT");
            // PlayerPrefs.GetInt returns 0 when PLAYER_VISIT was never saved, so a first launch
            // goes to scene 4.
            if(currentPlayer > 0)
                Application.LoadLevel(1);
            else
                Application.LoadLevel(4);
        }
        else if(!internetConnectionProblem){
            // Example: with loadingTime 2 and stateTime 1, Mathf.Round(428.5) rounds to even,
            // giving 428, so the width is 623. The clamp keeps the width within 195 to 1052.
            int width = LOADER_MIN_LENGTH + (int) Mathf.Round(speedOfLoading * stateTime);
            if(width > LOADER_MAX_LENGTH) {
                width = LOADER_MAX_LENGTH;
            }
            else if(width < LOADER_MIN_LENGTH) {
                width = LOADER_MIN_LENGTH;
            }
            loadingProgress.sizeDelta = new Vector2(width, 48);
        }
        stateTime += Time.deltaTime;
    }

    public void reconnectInternet() {
        Application.LoadLevel(Application.loadedLevel);
    }
}
