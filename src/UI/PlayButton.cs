using UnityEngine;

namespace UI
{
	public class PlayButton : MonoBehaviour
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
	
		public void Interaction()
		{
			// Loads scene 1.
			Application.LoadLevel(1);
		}
	}
}
