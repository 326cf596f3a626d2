/*
 * Holds one scheduled notification, with its start time, total time and type. The constructor
 * picks the notification text from the game's notification data according to that type.
 * fakeLocMessage looks up four fixed English messages through the language manager and joins them
 * with no separators.
 */
using UnityEngine;

public class NotificationObject
{
	public double startTime;
	public double TotalTime;
	public NotificationManager.NOTIFICATION_TYPE notificationType;
	public string notificationText;
	
	public NotificationObject(double timeToStart, double timeToEnd, NotificationManager.NOTIFICATION_TYPE type)
	{
		startTime = timeToStart;
		// Stores the timeToEnd argument unchanged.
		TotalTime = timeToEnd;
		notificationType = type;
		// Types without a case here leave notificationText null.
		switch (type)
		{
			case NotificationManager.NOTIFICATION_TYPE.REPAIR_COMPLETE:
				notificationText = GameDataManager.Instance.notificationData["REPAIR_NOTIFICATION"].stringValue;
				break;
			case NotificationManager.NOTIFICATION_TYPE.BUILDING_BONUS:
				notificationText = GameDataManager.Instance.notificationData["BUILDING_BONUS_NOTIFICATION"].stringValue;
				break;
			case NotificationManager.NOTIFICATION_TYPE.UPGRADE_COMPLETE:
				notificationText = GameDataManager.Instance.notificationData["UPGRADE_NOTIFICATION"].stringValue;
				break;
		}			
	}

	public string fakeLocMessage()
	{
		string repair = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Repairs are done! Time to play an invasion!");
		string fort = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Your city is ready! Come and collect all your coins!");
		string notif = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Dr. Mayhem's minions are invading! Let's stop them!");
		string upgrades = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Upgrades complete! Come show Dr. Mayhem who rocks!");

		return repair + fort + notif + upgrades;
	}
}
