using System.ComponentModel.Composition;

namespace DriveWorksEZ.Base
{
	/// <summary>
	/// The program's console, where the engines print what they do.
	/// </summary>
	[InheritedExport]
	public interface IOutputConsole
	{
		void Print(string text);

		void Clear();
	}
}
