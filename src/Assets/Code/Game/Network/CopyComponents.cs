/*
 * Declares marker property attributes for inspector fields, and a behaviour that passes each
 * listed component to a copy helper for a recipient object, optionally enabling each copy.
 */
using UnityEngine;

namespace Lanes {
public class ReadOnlyAttribute : PropertyAttribute {}
public class CommentAttribute : PropertyAttribute {
    public CommentAttribute(string text) { Text = text; }
    public string Text { get; set; }
}
public class BitMaskAttribute : PropertyAttribute {}
}

public class CopyComponents : MonoBehaviour
{
    public bool enable = false;
    public Behaviour[] components;
    public void CopyTo(GameObject recipient){
        foreach(var b in components) {
            var c = InGame.Utils.UnityUtils.CopyComponent(b, recipient);
            // The copy is tested with Unity's bool conversion, so a null or destroyed result is
            // skipped; without enable, a copy keeps whatever enabled state the helper left it in.
            if(c && enable) c.enabled = true;
        }
    }
}
