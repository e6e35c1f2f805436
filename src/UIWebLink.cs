/*
 * OpenWebLink plays m_WebLink as a full-screen movie, which input cancels, when isVideo is set,
 * otherwise opens it as a URL.
 */
using UnityEngine;

public class UIWebLink : MonoBehaviour {

	public bool isVideo = false;
	public string m_WebLink = "https://www.game.example";
	 
	public void OpenWebLink(){
		if(isVideo){
			Handheld.PlayFullScreenMovie ("" + m_WebLink, Color.black, FullScreenMovieControlMode.CancelOnInput);
		}else{
			UIHelpers.OpenURL(m_WebLink);
		}
	}
}
