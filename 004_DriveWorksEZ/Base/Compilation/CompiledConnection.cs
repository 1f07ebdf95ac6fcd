namespace DriveWorksEZ.Base
{
	/// <summary>
	/// A source and target connector pair and the link it was compiled from.
	/// </summary>
	public class CompiledConnection
	{
		public CompiledConnection(CompiledConnector sourceConnector, CompiledConnector targetConnector, IBlockLink link)
		{
			SourceConnector = sourceConnector;
			TargetConnector = targetConnector;
			Link = link;
		}

		public CompiledConnector SourceConnector { get; set; }

		public CompiledConnector TargetConnector { get; set; }

		public IBlockLink Link { get; set; }
	}
}
