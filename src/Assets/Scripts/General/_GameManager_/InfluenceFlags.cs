using System;


namespace Common
{
	[Flags]
	public enum InfluenceFlags
	{
		ElasticTarget = 0x01, // prefer units that can be pulled ..
		ForceSameLane = 0x02, // fetch only units in the same lane ..
		Sort = 0x04, // sort the list by dis to target (if no /OR/ target is a unit then by height on lane ?!)..
		/// <summary>
		/// All is its own bit 0x08, not the union of the other flags.
		/// </summary>
		All = 0x08,

	}
}
