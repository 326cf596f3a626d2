/*
 * Shows the Android review prompt at certain account level milestones, with title and message
 * taken from notification data.
 */
using UnityEngine;

public class RatingsReview : MonoBehaviour 
{
	public static RatingsReview Instance
	{
		get;
		private set;
	}

	void Awake ()
	{
		// Each Awake replaces Instance, so the last one loaded wins.
		Instance = this;
	}
	
	void Start () 
	{
	
	}

	public void CheckForRatings() 
	{
		int level = AccountManager.Instance.Level;
		Debug.Log("Ratings check!" + level );
	       // Asks at levels 6, 8, 10, 15, 20, 25 and 30, on every call made at one of those
	       // levels. Any other level does nothing.
	       switch(level)
	       {
	       case 6: 
	           AskForRatings();
	           break;
	       case 8: 
	           AskForRatings();
	           break;
	       case 10: 
	           AskForRatings();
	           break;
	       case 15: 
	           AskForRatings();
	           break;
	       case 20: 
	           AskForRatings();
	           break;
	       case 25: 
	           AskForRatings();
	           break;
	       case 30: 
	           AskForRatings();
	           break;
	       default:
          break;      
	       }
	}
  private void AskForRatings()
    {
         EtceteraAndroid.askForReview(1, 1, 1, GameDataManager.Instance.notificationData["RATE_APP_TITLE"].stringValue,
										   	   GameDataManager.Instance.notificationData["RATE_APP_MESSAGE"].stringValue, false);
    }
}
