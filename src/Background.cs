using UnityEngine;

/// <summary>
/// No state or behavior; attaching it changes nothing at runtime.
/// </summary>
public class Background : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
