/*
 * Declares a MonoBehaviour with a static Instance accessor over a private static field.
 */
using UnityEngine;

public class GlobalConvert : MonoBehaviour {

	static GlobalConvert instance = null;  
	public static GlobalConvert Instance 
	{ 
		get { return instance; } 
	}
}
