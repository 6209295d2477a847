/*
 * Confirmation dialog with two layouts. Awake hides both forms, then Build shows form01, which has
 * a price line and a warning, and BuildForm02 shows form02, which has a main and a sub text. Each
 * build sets the title and button labels and stores the confirm and cancel callbacks. Either
 * button runs its callback, if one was set, and then closes the popup with its end animation.
 */
using UnityEngine;

public class ConfirmPopup : BasePopup
{
	public UILabel 		titleLabel;
	public UILabel 		textLabel;
	public UISprite 	priceSprite;
	public UILabel 		priceLabel;
	public UILabel 		warningLabel;

    public UIButton     confirmButton;
    public UIButton     cancelButton;

	Callback 			_confirmCallback;
	Callback 			_cancelCallback;

	public UILabel mainTextLabel;
	public UILabel subTextLabel;

	[SerializeField] GameObject form01;
	[SerializeField] GameObject form02;

	public void Build(string title, string text, string warning, string priceType , int priceValue, string confirm, string cancel, Callback confirmCallback, Callback cancelCallback = null)
	{
		this.form01.SetActive(true);
		titleLabel.text = title;
		textLabel.text = text;
		warningLabel.text = warning;

		priceSprite.spriteName = priceType;
		// Groups thousands, so 12345 shows as "12,345". With this custom format a value of 0 shows
		// as an empty string.
		priceLabel.text = string.Format("{0:#,##}", priceValue);

        // Centres the icon and the amount as a pair with a 10-unit gap. For example, a sprite 40
        // wide and a label 60 wide give length 110, so the sprite goes to x = -55 and the label to
        // x = 55.
        float length = priceSprite.width + priceLabel.width + 10;
		priceSprite.transform.localPosition = new Vector3(-length/2f, priceSprite.transform.localPosition.y, priceSprite.transform.localPosition.z);
        // The label takes its y and z from the sprite so that the two stay on one line.
        priceLabel.transform.localPosition = new Vector3(length/2f, priceSprite.transform.localPosition.y, priceSprite.transform.localPosition.z);

		// An empty confirm text keeps the labels the prefab already has; the search includes
		// inactive child labels.
		if (!string.IsNullOrEmpty(confirm))
        {
            UILabel[] buttonTextLabels = confirmButton.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel label in buttonTextLabels)
            {
                label.text = confirm;
            }
        }

		// Stored even when null, replacing any callback from an earlier build.
		_confirmCallback = confirmCallback;

        if (!string.IsNullOrEmpty(cancel))
        {
            UILabel[] buttonTextLabels = cancelButton.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel label in buttonTextLabels)
            {
                label.text = cancel;
            }
        }
        _cancelCallback = cancelCallback;
	}

	public void BuildForm02(string title, string text, string subtext, string confirm, string cancel, Callback confirmCallback, Callback cancelCallback = null)
	{
		this.form02.SetActive(true);
		titleLabel.text = title;
		mainTextLabel.text = text;
		subTextLabel.text = subtext;
		if (!string.IsNullOrEmpty(confirm))
		{
			UILabel[] buttonTextLabels = confirmButton.GetComponentsInChildren<UILabel>(true);
			foreach (UILabel label in buttonTextLabels)
			{
				label.text = confirm;
			}
		}
		
		_confirmCallback = confirmCallback;
		
		if (!string.IsNullOrEmpty(cancel))
		{
			UILabel[] buttonTextLabels = cancelButton.GetComponentsInChildren<UILabel>(true);
			foreach (UILabel label in buttonTextLabels)
			{
				label.text = cancel;
			}
		}
		_cancelCallback = cancelCallback;
	}
	
	public void OnConfirm()
	{
        if (_confirmCallback != null)
        {
            _confirmCallback();
        }

		// The callback runs before Close, so it executes while the popup still exists.
		Close();
	}

	public void OnCancel()
	{
        if (_cancelCallback != null)
        {
    	    _cancelCallback();
	    }

	    Close();
	}
    protected override void Awake()
    {
        base.Awake();

		// Hides both layouts so that only the one picked by a later build call is visible.
		form01.SetActive(false);		
		form02.SetActive(false);		
    }
}
