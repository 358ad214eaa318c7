/*
 * Sets the sprites of the loop and speed buttons from the status strings that MusikPlayer passes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TopMenu : MonoBehaviour
{

	[System.Serializable]
	public class LoopImage
	{
		public Sprite loop_one;
		public Sprite loop_all;
	}

	[System.Serializable]
	public class SpeedImage
	{
		public Sprite slow;
		public Sprite normal;
		public Sprite fast;
	}

	public LoopImage loopImage;
	public Image loopButton;

	public SpeedImage speedImage;
	public Image speedButton;

	public void SwitchIcon(string status)
	{
		// Any status other than loop_one shows the loop_all sprite.
		if (status == "loop_one")
		{
			loopButton.sprite = loopImage.loop_one;
		}
		else
		{
			loopButton.sprite = loopImage.loop_all;
		}
	}

	public void SwitchSpeed(string status)
	{
		// Any status other than slow or normal, including an unknown one, shows the fast sprite.
		if (status == "slow")
		{
			speedButton.sprite = speedImage.slow;
		}
		else if (status == "normal")
		{
			speedButton.sprite = speedImage.normal;
		}
		else
		{
			speedButton.sprite = speedImage.fast;
		}
	}

}
