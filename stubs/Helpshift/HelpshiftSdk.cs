// Stand-in for the Helpshift help-desk SDK: there is no help desk to show, so opening the FAQ only logs it.
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static readonly HelpshiftSdk instance = new HelpshiftSdk();

        public static HelpshiftSdk getInstance()
        {
            return instance;
        }

        public void showFAQs()
        {
            Debug.Log("Helpshift: FAQ shown");
        }
    }
}
