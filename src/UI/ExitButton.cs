using UnityEngine;

namespace UI
{
	public class ExitButton : MonoBehaviour
	{
		protected UILabel label;
		protected UIButton button;
		
		// Use this for initialization
		private void Start()
		{
			label = GetComponent<UILabel>();
			button = GetComponent<UIButton>();
		}
		
		// Update is called once per frame
		private void Update()
		{
		}
		
		/// <summary>
		/// Application.Quit does nothing in the editor.
		/// </summary>
		public void Interaction()
		{
			Application.Quit();
		}
	}
}
