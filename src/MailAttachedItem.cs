/*
 * A single mail attachment slot that shows either a texture icon or a named sprite, plus an
 * amount. Disabling the slot resets it, so a reused slot never shows a previous attachment.
 */
using UnityEngine;

public class MailAttachedItem : MonoBehaviour {
	[SerializeField]
	public UITexture textureIcon;
	[SerializeField]
	private UISprite spriteIcon;
	[SerializeField]
	private UILabel amountLabel;

	public void SetItemIconTexture()
	{
		textureIcon.gameObject.SetActive(true);
		spriteIcon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Known currency sprite names get fixed pixel sizes. Any other name keeps the widget's current
	/// size, which may be left over from an earlier call.
	/// </summary>
	public void SetItemIconSprite(string spriteName)
	{
		textureIcon.gameObject.SetActive(false);
		spriteIcon.gameObject.SetActive(true);
		spriteIcon.spriteName = spriteName;

		switch(spriteName)
		{
		case "Gold":
			spriteIcon.width = 40;
			spriteIcon.height = 40;
			break;
			
		case "Stamina":
			spriteIcon.width = 25;
			spriteIcon.height = 47;
			break;
			
		case "Exp":
			spriteIcon.width = 40;
			spriteIcon.height = 40;
			break;
			
		case "Carat":
			spriteIcon.width = 28;
			spriteIcon.height = 44;
			break;

		case "VipPoint":
			spriteIcon.width = 39;
			spriteIcon.height = 44;
			break;
		}
	}

	public void SetItemAmount(int value)
	{
		amountLabel.gameObject.SetActive(true);
		// An amount of 0 leaves the label active but empty.
		amountLabel.text = (value == 0) ? string.Empty : value.ToString();
	}

	public void Reset()
	{
		textureIcon.gameObject.SetActive(false);
		spriteIcon.gameObject.SetActive(false);
		amountLabel.gameObject.SetActive(false);

		textureIcon.mainTexture = null;
		spriteIcon.spriteName = string.Empty;
		amountLabel.text = string.Empty;
	}

	void Awake()
	{
	}

	void OnEnable()
	{
	}

	/// <summary>
	/// Because of this reset, callers must set the icon and amount after the slot is enabled, not
	/// before.
	/// </summary>
	void OnDisable()
	{
		Reset ();
	}

}
