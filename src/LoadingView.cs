/*
 * Thin view over a loading screen that forwards a background texture, a description and a progress
 * value to its NGUI widgets.
 */
using UnityEngine;

public class LoadingView : MonoBehaviour {
	public UITexture _texBG;
	public UILabel _labelDesc;
	public UILabel _progressDesc;
	public UIProgressBar _progressBar; 

	public Texture BG
	{
		set{
			// A null texture is ignored and the current background stays.
			if (value == null)
				return;

			_texBG.mainTexture = value;
		}
	}

	public string Desc
	{
		set{
			_labelDesc.text = value;
		}
	}

	public float ProgressBar
	{
		get{
			return _progressBar.value;
		}
		set{
			_progressBar.value = value;
			// Shows the value as a percentage with one decimal under the current culture, so 0.456
			// reads as about 45.6 percent.
			_progressDesc.text = value.ToString("P1");
		}
	}
}
