/*
 * Value struct holding one float, center, which is 0 in a default instance.
 */
using UnityEngine;



namespace Common
{
	public struct InfluenceData
	{
		public float center;
	}
}
