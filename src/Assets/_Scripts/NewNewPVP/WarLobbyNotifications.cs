/*
 * Once profile data exists, copies another label's text and visibility each second; the copy
 * starts hidden on enable.
 */
using ServiceMessages;
using System.Collections;
using UnityEngine;

public class WarLobbyNotifications : MonoBehaviour
{
    // new missions or claim, popups

    public UILabel value;
    public UILabel target_value;

    private void OnEnable()
    {
        value.text = string.Empty;
        value.gameObject.SetActive(false);
        StartCoroutine(CheckNewMissions());
    }

    private IEnumerator CheckNewMissions()
    {
        while (PlayerProfile.Instance.data == null)
        {
            yield return null;
        }

        if (value != null && target_value != null)
        {
            value.text = target_value.text;
            value.gameObject.SetActive(target_value.gameObject.activeSelf);
        }

        yield return new WaitForSeconds(1f);

        // Restarts itself each second for as long as the object stays active.
        StartCoroutine(CheckNewMissions());
    }
}
