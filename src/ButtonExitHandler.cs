using UnityEngine;

public class ButtonExitHandler : MonoBehaviour
{
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void OnClick()
	{
		// Ignored during a fade, like the other title buttons.
		if (FadeManager.IsFadeMode)
		{
			return;
		}

		Application.runInBackground = false;
		Application.Quit();
	}
}
