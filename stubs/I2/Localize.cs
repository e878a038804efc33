// Stand-in for I2 Localization's Localize component: it keeps the term it is set to.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string Term { get; private set; }
        public string SecondaryTerm { get; private set; }

        public void SetTerm(string primary, string secondary)
        {
            Term = primary;
            SecondaryTerm = secondary;
        }
    }
}
