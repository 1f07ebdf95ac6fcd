/*
 * Values IBlockTab.TabType holds: standard tabs or subroutine tabs.
 */
namespace DriveWorksEZ.Base
{
	public enum TabType
	{
		Standard,
		Subroutine
	}
}
