namespace Common
{


    public enum InfluenceType
	{
		/// <summary>Leaves one empty..</summary>
		None = 0,
		/// <summary>Gets searchables in radius (could use ownlane/nextlane boolean here as well)..</summary>
		Area,
		/// <summary>..</summary>
		Single,
		/// <summary>Targets own spawn!</summary>
		Own,
	    /// <summary>
	    /// BothLanesArea takes implicit value 4, following Own at 3.
	    /// </summary>
	    BothLanesArea
	}
}
