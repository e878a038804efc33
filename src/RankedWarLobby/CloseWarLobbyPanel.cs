/*
 * Selects its own object on enable; once that selection is lost, it sends OnClick to the object
 * after 0.2 seconds, so tapping elsewhere triggers this object's click handlers.
 */
using UnityEngine;
using System.Collections;

public class CloseWarLobbyPanel : MonoBehaviour
{
    private bool bPanelShowed;

    void OnEnable()
    {
        bPanelShowed = true;
        UICamera.selectedObject = gameObject;
    }

    void OnSelect(bool isSelected)
    {
        if (!isSelected && bPanelShowed)
        {
            StartCoroutine(WaitAndSendClick());
        }
    }

    IEnumerator WaitAndSendClick()
    {
        yield return new WaitForSeconds(0.2f);
        gameObject.SendMessage("OnClick");
    }
}
