/*
 * Drives the map scene. A tap or left click is raycast into 2D colliders. Hitting a city tagged
 * City zooms and pans the camera onto it, opens the side panel and builds a scrolling list of
 * quest tickets from GameSystemControl data. Hitting a city tagged LockedCity briefly shows that
 * city's Locked text. Each frame, Update reads input, eases the orthographic size and camera
 * position toward the state held in isZoomed, and times out lock messages. Start must run first,
 * because intialiseScreen assigns the City and LockedCity tags that checkTouch tests.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MapSceneController : MonoBehaviour {
public float speed;
/// <summary>
/// Orthographic sizes that adjustZoom eases toward: normalZoom for the whole map and focusZoom
/// while a city is selected; the smaller size shows a closer view.
/// </summary>
private int normalZoom = 10;
private int focusZoom = 5;
/// <summary>
/// Multiplier on Time.deltaTime for the per-frame Lerp in adjustZoom and adjustCameraView; at 60
/// fps each frame closes about 5/60, roughly 8%, of the remaining gap.
/// </summary>
private float smooth = 5.0f;
public GameObject activeChevrons;
private float tempLocation;
private RuntimePlatform platform;

/// <summary>
/// True while zoomed onto a city; adjustZoom and adjustCameraView read it every frame to pick their
/// targets.
/// </summary>
private bool isZoomed;
/// <summary>
/// Blocks further city taps in checkTouch while a panel is open, and decides whether back closes
/// the panel or leaves the scene.
/// </summary>
private bool isCitySelected;

private GameObject sidePanel;


private GameObject city; 

public GameObject TicketDone;
public GameObject TicketActive;
public Texture playClicked;

public GameController gameController;
public IntructionController instructControl;

private Text sidePanelText;
private GameObject cityChevron;
private GameObject cityNames;
private GameObject highlight;

/// <summary>
/// Together with lockMessageState this forms a one-second timer: cityLockedMessage starts it and
/// lockMessaging counts it up.
/// </summary>
private bool lockerOn;
private float lockMessageState=0;
public AudioSource sceneSource;
public AudioClip mapClicked;
public AudioClip soundClickedLockedCity;
public AudioClip soundClickBack;
public AudioClip loadingMusic;

private float stateTime = 0;





void Start()
    {
        platform = Application.platform;
        sidePanel = GameObject.Find("BoardLayer");
        cityChevron = GameObject.Find("Chevrons");
        cityNames = GameObject.Find("CityNames");

        // All lock messages start hidden; cityLockedMessage enables one at a time.
        GameObject[] lockers = GameObject.FindGameObjectsWithTag("LockMessage");
        foreach (GameObject locker in lockers)
            locker.GetComponent<Text>().enabled = false;

        sidePanelText = GameObject.Find("CityName").GetComponent<Text>();
        // The panel is hidden and the chevrons shown before intialiseScreen, which moves
        // cityChevron (found above) onto the last open city.
        questPanel(false);
        intialiseScreen();

        // Auto open the ticket
        if (GameSystemControl.comingBackShow.Equals("newTicket"))
        {

            // Scene objects under Cities are named by city name, so the active city code is turned
            // into a name before the lookup.
            string cityName = GameSystemControl.getCityNameByCode(GameSystemControl.playerObject.activeCity);
            Debug.Log("Name of city"+cityName+" against :"+GameSystemControl.playerObject.activeCity);
            GameObject city = GameObject.Find("Cities/" + cityName);
            Debug.Log("AUTO OPENING THE MAP WITH CITY :" + city);

            // Same steps as a tap in checkTouch, except the target is also raised by 1 unit and
            // the other city names stay visible; the +4.5 on x puts the camera right of the city,
            // so the city appears left of centre.
            isZoomed = true;
            isCitySelected = true;
            StartCoroutine(Transition(new Vector3(city.transform.position.x + 4.5f, city.transform.position.y + 1.0f, transform.position.z)));
            questPanel(true);
            setSelectedCityName(cityName);
            intialiseBoardTickets(cityName); 
        }
        else
        {
            Debug.Log("We should");
            // First FTUE step: shows the opening instruction, hides the active chevrons and
            // advances the counter that checkTouch later tests for 2.
            if (GameSystemControl.checkFTUEProceedings() == 1)
            {
                string text = "This is the map. Your adventure begins at Anga. ";
                instructControl.playInstruction("Ujjain", new Vector3(-315.0f, -140.0f, 0.0f), true, new Vector2(-726.0f, 285.0f), new Vector2(880.0f, 190.0f), text);
                instructControl.setChevronPos(false, new Vector2(-416.0f, -465.0f));
                activeChevrons.SetActive(false);
                GameSystemControl.incrementProcedding();
                gameController.pushEvent("FTUE-lobbyQuestBtnClicked");
                gameController.pushEvent("FTUE-MapLoaded");
            }
        }
        
    }

    void Update()
    {
        // Mobile acts only when the first touch begins, and other platforms only on the frame the
        // left button goes down, so a held press is handled once.
        if (platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    checkTouch(Input.GetTouch(0).position);
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                checkTouch(Input.mousePosition);
            }
        }
        

        // Easing runs every frame regardless of input, so zoom and pan keep converging after the
        // tap that set the flags.
        adjustZoom();
        adjustCameraView();
        lockMessaging();
    }

    
    /// <summary>
    /// Adds elapsed seconds while a message is up; once past one second it hides every LockMessage
    /// text, not just the one shown.
    /// </summary>
    private void lockMessaging() {
        if (lockerOn) {
            lockMessageState += Time.deltaTime;
            if (lockMessageState > 1) {
                lockMessageState = 0;
                lockerOn = false;
                GameObject[] lockers = GameObject.FindGameObjectsWithTag("LockMessage");
                foreach (GameObject locker in lockers)
                    locker.GetComponent<Text>().enabled = false;
            }
        }
    }
    

    /// <summary>
    /// When zoomed, clamps the camera to x in [-14.08, 13.07] and y in [-7.56, 7.7], and the sign
    /// of the coordinate picks the edge: x 15 becomes 13.07 and x -20 becomes -14.08. When not
    /// zoomed, eases toward (-0.75, -1.13) instead.
    /// </summary>
    private void adjustCameraView() {
        if (isZoomed)
        {
            if (transform.position.x > 13.07f || transform.position.x < -14.08f)
            {
                tempLocation = (transform.position.x > 0) ? 13.07f : -14.08f;
                transform.position = new Vector3(tempLocation, transform.position.y, transform.position.z);
            }
            if (transform.position.y > 7.7f || transform.position.y < -7.56f)
            {
                tempLocation = (transform.position.y > 0) ? 7.7f : -7.56f;
                transform.position = new Vector3(transform.position.x, tempLocation, transform.position.z);
            }
        }
        else
        {

            transform.position = Vector3.Lerp(transform.position, new Vector3(-0.75f, -1.13f, transform.position.z), Time.deltaTime * smooth);

        }
    }
    

    /// <summary>
    /// Casts from the main camera through the screen point and takes the first 2D collider hit; the
    /// tags set in intialiseScreen pick the branch, and both branches are ignored while a city is
    /// selected.
    /// </summary>
    private void checkTouch(Vector3 position)
    {
        Ray ray = Camera.main.ScreenPointToRay(position);
        Debug.Log("RayOrigin: " + ray);
        RaycastHit2D hitInfo = Physics2D.Raycast(ray.origin, ray.direction);
        
        if(hitInfo.collider!=null && hitInfo.collider.tag == "City" && !isCitySelected) {
            sceneSource.PlayOneShot(mapClicked, 1.0F);

            gameController.clickEvent("-City-"+hitInfo.collider.name);

            Debug.Log(hitInfo.collider.transform.position);
            isZoomed = true;
            isCitySelected = true;
            StartCoroutine(Transition(new Vector3(hitInfo.collider.transform.position.x+4.5f, hitInfo.collider.transform.position.y, transform.position.z)));
            questPanel(true);
            setSelectedCityName(hitInfo.collider.name);
            intialiseBoardTickets(hitInfo.collider.name);
            // Unlike the auto-open path in Start, a tap also hides the other city labels;
            // onCloseModal shows them again.
            hideOtherCityNames(hitInfo.collider.name);

            // Second FTUE step, only when Anga is tapped: switches the instruction to the Play
            // button and registers this controller with instructControl.
            if(GameSystemControl.checkFTUEProceedings()==2 && 
                hitInfo.collider.name.Equals("Anga")){
                
                instructControl.hide();
                instructControl.playInstruction("TicketPlay", new Vector3(451, 216, 0), false, new Vector2(-447.0f, -185.0f), new Vector2(850.0f, 150.0f), "Tap on PLAY to start exploring. ");
                instructControl.addListenerFromMapScene(this);
                instructControl.hideChevron();
                gameController.pushEvent("FTUE-ujjainClicked");
                gameController.pushEvent("FTUE-ujjainSidePanelLoaded");
                GameSystemControl.incrementProcedding();
            }

        } else if (hitInfo.collider != null && hitInfo.collider.tag == "LockedCity" && !isCitySelected) {
            Debug.Log("Click on Locked City: " + hitInfo.collider.name);

            gameController.clickEvent("-L-City-" + hitInfo.collider.name);
            
            // A locked city only shows its label and restarts the timer; camera and selection
            // state are left unchanged.
            cityLockedMessage(hitInfo.collider.name);
            sceneSource.PlayOneShot(soundClickedLockedCity, 1.0F);
        }

    }

    /// <summary>
    /// Deactivates every direct child of CityNames whose name differs from exceptThisCity; the
    /// match is exact and case-sensitive, so a label stays visible only if its name equals the
    /// collider's name.
    /// </summary>
    public void hideOtherCityNames(string exceptThisCity) {
        Debug.Log("HIDING OTHER CITy names");
        Transform container = GameObject.Find("CityNames").transform;
        foreach (Transform child in container)
        {
            if (!child.gameObject.name.Equals(exceptThisCity)) {
                child.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reactivates all direct children of CityNames, undoing hideOtherCityNames.
    /// </summary>
    public void showAllCityNames()
    {
        Transform container = GameObject.Find("CityNames").transform;
        foreach (Transform child in container)
        {
            child.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Goes straight to onTicketClick for c1area1 with the green-button texture swap.
    /// </summary>
    public void startFirstQuest() {
        Debug.Log("START FIRST QUEST");
        onTicketClick("c1area1", 2, true);
    }

    /// <summary>
    /// Each frame closes the fraction deltaTime*smooth of the gap, so the zoom changes quickly at
    /// first and slows near the target.
    /// </summary>
    private void adjustZoom() {
        if (isZoomed)
        {
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, focusZoom, Time.deltaTime * smooth);
        }
        else {
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, normalZoom, Time.deltaTime * smooth);

        }
    }

    /// <summary>
    /// Moves the camera linearly from its current position to targetPos over about 0.1 s. t grows
    /// by 10 per second, so at 60 fps the move takes 6 frames. Vector3.Lerp clamps t to 1, so an
    /// overshoot on the last step still lands exactly on target. yield return 0 waits one frame.
    /// </summary>
    IEnumerator Transition(Vector3 targetPos)
    {
        float t = 0.0f;
        Vector3 startingPos = transform.position;

        while (t < 1.0f)
        {
            t += Time.deltaTime * (10);
            transform.position = Vector3.Lerp(startingPos, targetPos, t);
            yield return 0;
        }
    }

    /// <summary>
    /// Expects a child of CityNames named like the tapped collider, itself holding a Locked child
    /// with a Text. Resetting lockMessageState to 0 gives each tap a full second.
    /// </summary>
    private void cityLockedMessage(string name) {
        GameObject cities = GameObject.Find("CityNames");
        cities.transform.Find(name).Find("Locked").GetComponent<Text>().enabled = true;
        lockerOn = true;
        lockMessageState = 0;
    }




    /// <summary>
    /// The side panel and the active chevrons are kept opposite: showing one hides the other.
    /// </summary>
    private void questPanel(bool status)
	{
        sidePanel.SetActive(status);
        activeChevrons.SetActive(!status);
	}


	/// <summary>
	/// Prefers the Play button under TicketPlay(Clone) and falls back to the one built by
	/// placeTickets, named ticket-&lt;questId&gt;. Only green tickets swap to the pressed texture.
	/// The quest id is stored in GameSystemControl.selectedQuest before scene 3 is loaded.
	/// </summary>
	public void onTicketClick(string questId, int staminaUsed, bool isGreenButton)
	{
        gameController.clickEvent("-Quest-Ticket-" + questId);
        GameObject button = GameObject.Find("TicketPlay(Clone)/Play");


        if (button == null)
        {
            button = GameObject.Find("ticket-" + questId + "/Play");
        }
        
        if (isGreenButton) {
            button.GetComponent<RawImage>().texture = playClicked;
             }
        sceneSource.PlayOneShot(mapClicked, 1.0F);

        GameSystemControl.selectedQuest = questId;
        Application.LoadLevel(3);
	}


	/// <summary>
	/// Clearing both flags lets adjustZoom and adjustCameraView ease back to the full map on the
	/// following frames, and re-enables city taps.
	/// </summary>
	public void onCloseModal()
	{
        gameController.clickEvent("-Close-Modal");
        sceneSource.PlayOneShot(soundClickBack, 1.0F);
		isZoomed = false;
		isCitySelected = false;
		questPanel(false);
		activeChevrons.SetActive (true);
        showAllCityNames();

	}

    /// <summary>
    /// Two-level back: first closes an open city panel, otherwise loads scene 1.
    /// </summary>
    public void back() {
        if (isCitySelected)
        {
            onCloseModal();
            gameController.clickEvent("-Back-Panel-Active");
        }
        else
        {
            sceneSource.PlayOneShot(soundClickBack, 1.0F);
            Application.LoadLevel(1);
            gameController.clickEvent("-Back-Scene");
        }
        
    }

    private void setSelectedCityName(string name)
    {
        sidePanelText.text = name;
    }
	
	/// <summary>
	/// Walks the children of Cities in hierarchy order, numbering them c1, c2 and so on. Every city
	/// up to and including the one whose code equals activeCity is open, and every later one is
	/// locked; if none matches, all stay open. Example: activeCity c2 with four children opens c1
	/// and c2 and locks c3 and c4. Chevron and Highlight move for each open city, so they end on
	/// the last one.
	/// </summary>
	private void intialiseScreen()
	{

        int cityCount = 1;
        bool locked = false;
        Debug.Log("*** INTIALISING THE SCREEN ***");


        GameObject Cities = GameObject.Find("Cities");
        foreach (Transform city in Cities.transform)
        {
            Debug.Log("Temp child is " + city);
            if (locked)
            {
                // Each city shows either its Open or its Locked child, and the tag decides how
                // checkTouch treats a hit.
                city.FindChild("Open").gameObject.SetActive(false);
                city.tag = "LockedCity";
            }
            else
            {
                city.FindChild("Locked").gameObject.SetActive(false);

                cityChevron.transform.position = new Vector3(city.position.x, city.position.y, cityChevron.transform.position.z);

                GameObject highlight = GameObject.Find("Highlight");
                highlight.transform.position = new Vector3(city.position.x, city.position.y, highlight.transform.position.z);

                city.tag = "City";
            }

            if (GameSystemControl.playerObject.activeCity.Equals("c" + cityCount++))
            {
                locked = true;
            }
        }
    }

    /// <summary>
    /// Builds tickets only when the player's currentQuest exists in allAreas; otherwise the scroll
    /// list keeps whatever it already held.
    /// </summary>
    private void intialiseBoardTickets(string cityName)
    {
        GameSystemControl.Area area;
        if (GameSystemControl.allAreas.TryGetValue(GameSystemControl.playerObject.currentQuest, out area)) {
            placeTickets(GameSystemControl.playerObject.currentQuest, cityName);
        }
    }


    #region Ticket Generation

    /// <summary>
    /// Clears the list, then walks &lt;cityCode&gt;area1, area2 and so on in order. Each area
    /// before currentQuest gets a TicketDone. currentQuest gets a TicketActive with a progress bar
    /// and ends the walk, and a missing area code also ends it, so a finished city shows only done
    /// tickets.
    /// </summary>
    private void placeTickets(string currentQuest, string cityName)
    {
        bool startUpdation = true;
        int areaCount = 1;
       
        GameSystemControl.Area area;
        string areaCode ;
        GameSystemControl.City city;
       

        GameObject scrollContent = GameObject.Find("ScrollContent");
        RectTransform content = scrollContent.GetComponent<RectTransform>();

        foreach (Transform child in scrollContent.transform) {
            // Object.Destroy is deferred to the end of the frame, so old children still exist
            // while new ones are added.
            Object.Destroy(child.gameObject);
        }


        int gapY = 236;
        int gapYInner = 10;
        int countOfTickets = 0;
        float heightOfTicket = 280f;

        city = GameSystemControl.getCity(cityName);
       
        //Temporary just to gather the height of the panel
        GameObject tempTicketActive = Instantiate(TicketActive, TicketActive.transform.position, Quaternion.identity) as GameObject;
       
        tempTicketActive.transform.SetParent(scrollContent.transform, false);
      
        heightOfTicket = tempTicketActive.transform.position.y;
       
        Destroy(tempTicketActive);

        int positionY = 0;

        Debug.Log("Player current city: "+GameSystemControl.playerObject.activeCity);
        // In the player's current city the count comes from currentQuest (c2area3 gives 3),
        // elsewhere from city.countQuests. Content height is count*(236+20). positionY is half the
        // span of ticket offsets, so 3 tickets give (2*236)/2 = 236.
        if (GameSystemControl.playerObject.activeCity.Equals(city.cityCode))
        {
            countOfTickets = getCountOfTickets(GameSystemControl.playerObject.currentQuest);
            content.sizeDelta = new Vector2(content.sizeDelta.x, countOfTickets * (gapY + 2 * gapYInner));
            positionY = ((countOfTickets - 1) * gapY) / 2;
        }
        else {
            Debug.Log("Count of tickets will be " + city.countQuests);
            content.sizeDelta = new Vector2(content.sizeDelta.x, city.countQuests * (gapY + 2 * gapYInner));
            positionY = ((city.countQuests - 1) * gapY) / 2;
        }

        Debug.Log("PosY:"+positionY);
        while (startUpdation)
        {
            areaCode = city.cityCode+"area" + areaCount;
            if (GameSystemControl.allAreas.TryGetValue(areaCode, out area))
            {

                
                if (areaCode.Equals(currentQuest))
                {
                    
                    
                    startUpdation = false;
                    GameObject nextTicketActive = Instantiate(TicketActive, TicketActive.transform.position, Quaternion.identity) as GameObject;

                    nextTicketActive.transform.SetParent(scrollContent.transform, false);
                    
                    Debug.Log("New Ticket, POSY:" + positionY + "count is " + areaCount + " self " + nextTicketActive.transform.position.y);

                    // Shifts each ticket by (areaCount-1)*gapY - positionY from the prefab's local
                    // y; with 3 tickets the offsets are -236, 0 and +236, so area1 sits lowest and
                    // later areas rise.
                    nextTicketActive.transform.localPosition = new Vector3(nextTicketActive.transform.localPosition.x, nextTicketActive.transform.localPosition.y - positionY + ((areaCount - 1) * gapY), nextTicketActive.transform.localPosition.z);



                    Button go = nextTicketActive.GetComponent<Button>();


                    nextTicketActive.transform.Find("Name").GetComponent<Text>().text = area.friendlyName;
                    nextTicketActive.name = "ticket-" + areaCode;
                    // A fresh local per iteration, so each listener captures its own code and
                    // stamina rather than the shared areaCode declared outside the loop.
                    string pickedAreaCode = areaCode;

                    int staminaPerTap = area.staminaConsumedPerTap;
                    nextTicketActive.transform.Find("Use").GetComponent<Text>().text = "-" + staminaPerTap;

                    go.onClick.AddListener(delegate { 
                        onTicketClick(pickedAreaCode, staminaPerTap, true); 
                        });

                    


                    RectTransform bar = nextTicketActive.transform.Find("Progress").GetComponent<RectTransform>();
                    // The fraction is computed in float, and the bar is 250 units wide at 100%.
                    // Example: 3 of 10 taps gives 0.3, width 75 and height 32; 1 of 10 gives width
                    // 25, under the 45 threshold, so height 16. The percentage text is truncated,
                    // not rounded.
                    float percen = GameSystemControl.playerObject.currentQuestCompletions/(float) area.numOfTaps;
                    float width = 250 * percen;
                        width = Mathf.Round(width);

                    int height;
                    if (width > 45)
                    {
                        height = 32;
                    }
                    else
                    {
                        height = 16;
                    }

                    bar.sizeDelta = new Vector2(width, height);
                    nextTicketActive.transform.Find("Percentage").GetComponent<Text>().text = (int)(percen*100) + "%";
                    areaCount++;

                }
                else
                {
                    Debug.Log("New Ticket, POSY:" + positionY + "count is " + areaCount);
                    GameObject nextTicketDone = Instantiate(TicketDone, TicketDone.transform.position, Quaternion.identity) as GameObject;
                    Debug.Log("NEW TICKET PROBLEM: "+ nextTicketDone);
                    nextTicketDone.transform.SetParent(scrollContent.transform, false);

                    Debug.Log("New Ticket, POSY:" + positionY + "count is " + areaCount + " self " + nextTicketDone.transform.position.y);

                    nextTicketDone.transform.localPosition = new Vector3(nextTicketDone.transform.localPosition.x, nextTicketDone.transform.localPosition.y - positionY + ((areaCount - 1) * gapY), nextTicketDone.transform.localPosition.z);



                    nextTicketDone.transform.Find("Name").GetComponent<Text>().text = area.friendlyName;
                    nextTicketDone.name = "ticket-" + areaCode;
                    Button go = nextTicketDone.GetComponent<Button>();
                    string pickedAreaCode = areaCode;
                    int staminaPerTap = area.staminaConsumedPerTap;
                    Debug.Log("NEW TICKET PROBLEM");
                    nextTicketDone.transform.Find("Use").GetComponent<Text>().text = "-" + staminaPerTap;

                    go.onClick.AddListener(delegate { 
                        onTicketClick(pickedAreaCode, staminaPerTap, false); 
                        });
                }
            }
            else {
                startUpdation = false;
            }

            areaCount++;

        }


        
        

    }

    /// <summary>
    /// Parses the text after the first "area" in a quest code, so c2area3 yields 3. Returns 0 when
    /// "area" is absent, and int.Parse throws if the remainder is not a plain integer.
    /// </summary>
    private int getCountOfTickets(string codeString) {
        string word = "area";
        int wordIndex = codeString.IndexOf(word);
        if (wordIndex != -1)
        {
            string substring = codeString.Substring(wordIndex + word.Length);
            Debug.Log("COUNT OF TICKETS IN THIS " + substring);
            return int.Parse(substring);
         }

        return 0;
    }

    #endregion
}
