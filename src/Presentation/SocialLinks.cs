/*
 * Each public method opens one fixed external web page in the browser through Application.OpenURL.
 */
using UnityEngine;

namespace Pawnbarian.Presentation
{
	public class SocialLinks : MonoBehaviour
	{
	public void OpenTwitter()
		{
			Application.OpenURL("https://twitter.com/example_studio");
		}

		public void OpenDiscord()
		{
			Application.OpenURL("https://discord.com/invite/example");
		}
		
		public void OpenHomepage()
		{
			Application.OpenURL("https://studio.example");
		}
	}
}
