using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes a stat bar's fill width between MIN and MAX and toggles optional start/end caps.
/// </summary>
public class ProgressController : MonoBehaviour {
	
	// Minimum width of progress
	private int MIN;	
	// Maximum width of progress
	private int MAX;	
	
	// Height of progress bar
	private int HEIGHT;
	
	private Text statText;
	
	private RectTransform progressFiller;
	private GameObject progressEnd;
	private GameObject progressBegin;
	// Whether the progress bar has a start component
	public bool hasStart = false;	
	// Whether the progress bar has an end component
	public bool hasEnd = false;		
	
	
	/// <summary>
	/// hasStart and hasEnd must be set before Awake; the caps are only looked up when they are set.
	/// </summary>
	void Awake()
	{
		statText = transform.Find("Value").GetComponent<Text>();
		progressFiller = transform.Find("ProgressFiller/FillerBlock").GetComponent<RectTransform>();
		if (hasEnd)
		{
			progressEnd = transform.Find("ProgressFiller/FillerEnd").gameObject;
		}
		if (hasStart)
		{
			progressBegin = transform.Find("ProgressFiller/FillerStart").gameObject;
		}
	}

	
	/// <summary>
	/// Must be called before updateLength; until then MIN, MAX and HEIGHT are zero.
	/// </summary>
	public void setBounds(int min, int max, int height)
	{
		this.MIN = min;
		this.MAX = max;
		this.HEIGHT = height;
	}
	
	public void updateText(string text)
	{
		statText.text = text;
	}

	/// <summary>
	/// Expects 0..1; e.g. MAX 200 and 0.5 give width 100, and anything below MIN is raised to MIN.
	/// </summary>
	public void updateLength(float normalisedProgress)
	{
		// Scales sizeDelta by normalised value
		int size = Mathf.FloorToInt(normalisedProgress * MAX); 

		// clamp to bounds
		if (size > MAX)
		{
			size = MAX;		
		}
		else if (size < MIN)
		{
			size = MIN;
		}

		progressFiller.sizeDelta = new Vector2(size, HEIGHT);

		// The end cap shows only when the bar is exactly full and hides at any smaller width.
		if (size == MAX)
		{
			if (hasEnd)
			{
				if (!progressEnd.activeInHierarchy)
				{
					progressEnd.SetActive(true);
				}
			}
		}
		else if (size < MAX )
		{
			if (hasEnd) 
			{
				if (progressEnd.activeSelf)
				{
					progressEnd.SetActive(false);
				}
			}			
		}

		// The start cap shows at any width above zero and hides on an empty bar.
		if (size > 0)
		{
			if (hasStart)
			{
				if (!progressBegin.activeSelf)
				{
					progressBegin.SetActive(true);
				}
			}
		}
		else if (size < 1)
		{
			if (hasStart)
			{
				if (progressBegin.activeSelf)
				{
					progressBegin.SetActive(false);
				}
			}
		}

	}

}
