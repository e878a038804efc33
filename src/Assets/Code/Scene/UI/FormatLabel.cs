/*
 * Every frame, sets the UILabel on this object to localizeBase localized with param, if that label
 * exists.
 */
using UnityEngine;
using InGame.Utils;

public class FormatLabel : MonoBehaviour
{
    public string localizeBase, param;

    public void Update()
    {
        var ml = GetComponent<UILabel>();

        if(ml)
            ml.text = LocUtils.Localize(localizeBase, param);
    }
}
