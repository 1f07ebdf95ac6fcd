namespace DriveWorksEZ.Base.Enums
{
	public enum WriteEnterDelay
	{
		Delay2000Ms,
		Delay5000Ms
	}
}
