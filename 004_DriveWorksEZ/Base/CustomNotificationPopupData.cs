/*
 * Header, body and single-button texts for a custom notification popup.
 */
namespace DriveWorksEZ.Base
{
	public class CustomNotificationPopupData
	{
		public string HeaderText { get; set; }

		public string BodyText { get; set; }

		public string Button1Text { get; set; }
	}
}
