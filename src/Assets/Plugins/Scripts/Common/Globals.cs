/*
 * Holds one match's named float tuning values and lane geometry. The GameStartInfo constructor
 * fills them from parallel name and value lists and replaces the lane defaults with level data.
 */
using System.Collections.Generic;
using Messages;

namespace Common
{
    public partial class Globals
    {
        private Dictionary<string, float> rows;
        public float laneLength = 200;
        public float invokerOffset = 40;
        public float commonZone = 60;

        public Globals() { rows = new Dictionary<string, float>(); }

        public Globals(GameStartInfo info)
        {
            rows = new Dictionary<string, float>();
            for (int i = 0; i < info.globalParams.Count; i++)
            {
                // Dictionary.Add throws on a repeated parameter name.
                rows.Add(info.globalParams[i], info.globalValues[i]);
            }
            laneLength = info.levelData.laneLength;
            invokerOffset = info.levelData.invokerOffset;
            commonZone = info.levelData.commonZone;
        }

        /// <summary>
        /// An absent name returns 0, the same as a stored 0; Has tells the two apart.
        /// </summary>
        public float Get(string parameter)
        {
            if (!Has(parameter))
                return 0;
            return rows[parameter];
        }

        internal bool Has(string parameter)
        {
            return rows.ContainsKey(parameter);
        }
    }
}
