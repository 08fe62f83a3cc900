/*
 * Makes a hovered or selected button pulse by tweening its label colour between the button's
 * default and hover colours. Update starts a new tween only while the hover or select flag is set.
 */
using UnityEngine;

namespace UI
{
	public class FlashingButton : MonoBehaviour
	{
		protected UILabel label;
		protected UIButton button;

		protected Color hoverColor;
		protected Color flashColor;
		
		protected bool isHovering;
	
		// Use this for initialization
		private void Start()
		{
			label = GetComponent<UILabel>();
			button = GetComponent<UIButton>();
			
			hoverColor = button.hover;
			isHovering = false;
		}
	
		// Update is called once per frame
		private void Update()
		{
			if (isHovering)
			{
				FlashButton();
			}
		}
	
		private void OnHover(bool isOver)
		{
			isHovering = isOver;
		}
	
		private void OnSelect(bool selected)
		{
			isHovering = selected;
		}
	
		protected void FlashButton()
		{
			// The comparison is exact, so a new tween starts only when the colour sits at one
			// endpoint, alternating every 0.5 s.
			if (label.color.Equals(button.defaultColor))
			{
				TweenColor.Begin(this.gameObject, 0.5f, hoverColor);
			}
			
			else if (label.color.Equals(hoverColor))
			{
				TweenColor.Begin(this.gameObject, 0.5f, button.defaultColor);
			}		
		}
	}
}
