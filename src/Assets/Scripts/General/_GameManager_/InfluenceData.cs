using UnityEngine;

using GameProto;


namespace Common
{
	public struct InfluenceData
	{
		public float center;
	}
}
