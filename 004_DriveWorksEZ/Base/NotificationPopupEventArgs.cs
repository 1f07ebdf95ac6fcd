/*
 * Event data for a notification popup: the type to show and, for a Custom popup, its texts; Data
 * is null when none are passed.
 */
using System;

namespace DriveWorksEZ.Base
{
	public class NotificationPopupEventArgs : EventArgs
	{
		public NotificationPopupEventArgs(NotificationPopupType notificationPopupType, CustomNotificationPopupData data = null)
		{
			NotificationPopupType = notificationPopupType;
			Data = data;
		}

		public NotificationPopupType NotificationPopupType { get; set; }

		/// <summary>
		/// The texts of a Custom popup.
		/// </summary>
		public CustomNotificationPopupData Data { get; set; }
	}
}
