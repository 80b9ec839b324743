/*
 * Collects counted events in memory and periodically posts them as a form-encoded body to a stats
 * server. One instance persists across scenes. Awake sets up the queues and the static identity
 * values, and init must be called before Update starts timing flushes. Each count call checks its
 * fields, stamps the event and queues it. While a post is in flight, new events go to a side list
 * that is merged back once the post finishes; a successful response clears the sent events, and an
 * error keeps them for the next flush.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class StatsClientUnity:MonoBehaviour{
	public String prodStatsServerURL=string.Empty;
	public bool isProduction;
	
	public String devStatsServerURL=string.Empty;
	public String appVersion = string.Empty;
	
	public static String SESSION_ID;
	public static String USER_ID;
	public static String OS;
	public static String APP_V;
	
	private String pid = string.Empty;
	private String installOS = string.Empty;
	/// <summary>
	/// Seconds between flush attempts; init replaces this default.
	/// </summary>
	private float flushInterval = 2f;
	
	/// <summary>
	/// When true, pid and installOS prefix the payload itself; when false they are sent as separate
	/// form fields.
	/// </summary>
	private bool concatPidWithStats = true;
	static String STATS_FIELD_SEPARATOR =",";
	
	private bool initialized = false;
	
	public static bool makeInstallCall = true;
	
	public static bool makeLoadCall = true;
	
	private static StatsClientUnity instance;
	
	/// <summary>
	/// True from the start of flushCounter until its post completes; it routes new counters to
	/// tempCountersQueue and blocks another flush.
	/// </summary>
	private bool activeHttpCall = false;
	
	private float stateTime = 0f;
	
	private bool countTime = false;
	
	private List<StatsCounter> statsCountersQueue;
	private List<StatsCounter> tempCountersQueue;
	
	public static StatsClientUnity Instance{
		get { return instance;}
	}
		
	void Awake(){
		// A second instance destroys its own GameObject and returns before touching any static
		// field.
		if(instance != null && instance != this) {
			GameObject.Destroy(gameObject);
			return;
		} else {
			instance = this;
		}
		
		GameObject.DontDestroyOnLoad (gameObject);
		
		Debug.Log("StatsClientUnity - AWAKE called");	
		
		statsCountersQueue = new List<StatsCounter>();
		
		tempCountersQueue = new List<StatsCounter>();
		
		USER_ID = PlayerPrefs.GetString("PLAYER_ID");
		
		APP_V = PlayerPrefs.GetString("PLAYER_APP_V");
		
		// After this check APP_V always equals the inspector's appVersion; the stored value never
		// wins.
		if(APP_V==string.Empty || APP_V!=this.appVersion){
			APP_V = this.appVersion;	
		}
		
		if(USER_ID==string.Empty){
            // The roll is appended to the timestamp as text: a timestamp of 1000 and a roll of 42
            // give "100042". Range's upper bound is exclusive, so the roll is 1 to 99.
            USER_ID = getCurrentTimeStamp() + string.Empty + UnityEngine.Random.Range(1, 100);		
		}else{
			// A stored id means this is not a first run, so the install event is suppressed.
			makeInstallCall = false;
		}
		
		// Timestamp 1000 and user id "100042" give the session id "1000100042".
		SESSION_ID = getCurrentTimeStamp() + USER_ID;
		
		OS = Application.platform == RuntimePlatform.Android ? "Android":"Editor";
		
	}
	
	void Update () {
		if(countTime){
			// While a post is active the timer keeps growing, so the next flush starts on the
			// first frame after the post ends.
			stateTime = stateTime + Time.deltaTime;
			if(stateTime > flushInterval && !activeHttpCall){
				stateTime = 0f;
				StartCoroutine(flushCounter());
			}	
		}
	}
	
	public void init(String pid, String installOS, bool concatPidWithStats, float flushInterval){
		Debug.Log("StatsClientUnity - init called");
		
		// A missing URL is only logged; init still goes on and enables flushing.
		if(isProduction && this.prodStatsServerURL.Equals(string.Empty)){
			Debug.LogError("StatsClientUnity - Stats Server PROD address not set.");
		}else if(!isProduction && this.devStatsServerURL.Equals(string.Empty)){
			Debug.LogError("StatsClientUnity - Stats Server DEV address not set.");
		}
		this.pid = pid;
		this.installOS = installOS;
		this.concatPidWithStats = concatPidWithStats;
		this.flushInterval = flushInterval;
		countTime = true;
	}
		
	public void count(String counter, int count, String kingdom, String phylum, String classs, String family, String genus){
		Debug.LogError("New counter with name : " + kingdom);
		// A null argument throws when Equals or IndexOf is called on it.
		if(!counter.Equals(string.Empty))
		{
			// '|' separates records in serializeStats, so an event with '|' in any field is
			// dropped whole.
			if(counter.IndexOf("|")!=-1 || kingdom.IndexOf("|")!=-1 || phylum.IndexOf('|')!=-1 || classs.IndexOf('|')!=-1 || family.IndexOf('|')!=-1 || genus.IndexOf('|')!=-1){
				Debug.LogError("StatsUnity Client - | symbol is used as delimiter down the line, don't use it");
				return;
			}
			
			StatsCounter statsCounterModel 	=	new StatsCounter();
			statsCounterModel.counter 			= counter;
			statsCounterModel.count 			= count;
			statsCounterModel.kingdom 			= kingdom;
			statsCounterModel.phylum 			= phylum;
			statsCounterModel.classs 			= classs;
			statsCounterModel.family 			= family;
			statsCounterModel.genus 			= genus;
			
            statsCounterModel.timestamp 		= getCurrentTimeStamp() + string.Empty;
                
			pushToQueue(statsCounterModel);
		}else{
			Debug.LogError("StatsClientUnity - counter is empty.");
			return;
		}
	}
	
	public void installEvent() {
		// The static flag limits the install event to one per process, and Awake clears it when an
		// id was already stored.
		if (makeInstallCall) {
			count ("kalyug", 1, "install", string.Empty, string.Empty, APP_V, SESSION_ID);
			makeInstallCall = false;
		}
	}
	
	public void loadEvent() {
		if (makeLoadCall) {
			count ("kalyug", 1, "load", string.Empty, string.Empty, APP_V, SESSION_ID);
			makeLoadCall = false;
		}
	}
	
	String getServerUrl(){
		
		if(isProduction){
			return this.prodStatsServerURL;
		}
		
		return this.devStatsServerURL;
	}
	
	int getCurrentTimeStamp(){
	    // Whole seconds since 08:00 UTC on 1 January 1970, truncated to int.
	    return (Int32)(System.DateTime.UtcNow - new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}
	
		
	String serializeStats(){
		String toReturn = string.Empty; 
		int size = statsCountersQueue.Count;
		for(int i=0;i<size;i++){
			StatsCounter model = statsCountersQueue[i];
			// Every record is preceded by '|', so two events give "|a,1,...|b,2,..." and an empty
			// queue gives an empty string.
			toReturn = toReturn	+	"|" + model.serialize();
		}
		return toReturn;
	}
	
	IEnumerator flushCounter(){
		Debug.Log("Flushing the counter.");
		String dataToSend = string.Empty;
		bool sendStats = false;
		// Set before serializing so that counters pushed during the post land in tempCountersQueue
		// rather than the list being sent.
		activeHttpCall = true;
		String data = serializeStats();
		
		Debug.Log("DATA: "+data + " with number of events: " + statsCountersQueue.Count);
		
		if(!data.Equals(string.Empty)){
			if(concatPidWithStats){
                // With pid "p1", installOS "ios" and data "|x,..." this gives "p1,ios|x,...".
                data =  this.pid+","+this.installOS+data;
			}
			dataToSend = "c="+data;
			
			if(!concatPidWithStats){
				dataToSend = dataToSend+"&pid="+pid+"&installOS="+installOS;
			}

			sendStats = true;
		}
		
		if(!sendStats){
			activeHttpCall = false;
			yield break;
		}
		
		Dictionary<string, string> headers = new Dictionary<string, string>();        
		
		headers.Add ("Content-Type", "application/x-www-form-urlencoded");		
		
		// Encoding.ASCII turns any non-ASCII character into '?'.
		byte[] postData = System.Text.Encoding.ASCII.GetBytes(dataToSend.ToCharArray());
		WWW www = new WWW(getServerUrl()+"/stats/s", postData,headers);
		yield return www;
		
		// On an error the queue is kept, so those events are resent with newer ones at the next
		// flush.
		if (www.error == null) {
			 Debug.Log("Response from server received: "+www.text);
			 clearStatsCounters();
		}else{  
			Debug.Log("WWW Error: "+ www.error);                
		}
		
		activeHttpCall = false;
		
		// Runs after the clear, so events queued during the post survive and follow any events
		// kept from a failed post.
		moveTempCounterToMain();
				
	}
	
	class StatsCounter{
		public String counter{get;set;}
		public int count{get;set;}
		public String kingdom{get;set;}
		public String phylum{get;set;}
		public String classs{get;set;}
		public String family{get;set;}
		public String genus{get;set;}
		public String timestamp{get;set;}
		
		/// <summary>
		/// Eight fields joined by commas in a fixed order: counter, count, kingdom, phylum, classs,
		/// family, genus, timestamp.
		/// </summary>
		public String serialize(){
			return counter	+	STATS_FIELD_SEPARATOR
							+	count + STATS_FIELD_SEPARATOR
							+ 	kingdom	+	STATS_FIELD_SEPARATOR
							+ 	phylum + STATS_FIELD_SEPARATOR
							+ 	classs + STATS_FIELD_SEPARATOR
							+	family	 + STATS_FIELD_SEPARATOR
							+	genus + STATS_FIELD_SEPARATOR
							+	timestamp;
		}
	}
	
	void pushToQueue(StatsCounter statsCounter){
        Debug.Log("Pushing Counter to Queue: Active HTTP Call is" + activeHttpCall);
		if(!activeHttpCall){
			statsCountersQueue.Add(statsCounter);	
		}else{
			tempCountersQueue.Add(statsCounter);
		}
		
	}
	
	void moveTempCounterToMain(){		
		for(int i=0;i<tempCountersQueue.Count;i++){
			StatsCounter item = tempCountersQueue[i];
			statsCountersQueue.Add(item);
		}

		tempCountersQueue.Clear();
	}
	
	void clearStatsCounters(){
		statsCountersQueue.Clear();
	}	
}
