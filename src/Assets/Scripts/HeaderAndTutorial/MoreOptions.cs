using UnityEngine;

/// <summary>The header's drop-down of more options, closed when an action leaves the header.</summary>
public class MoreOptions : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
