/*
 * Hides the war lobby and global menu while the campaign panel is enabled, restoring them on
 * disable.
 */
using UnityEngine;

public class PanelCampaign : MonoBehaviour
{

  public GameObject panelWarlobby;
  public GameObject panelMenuGlobal;

  void OnEnable()
  {
    panelWarlobby.SetActive(false);
    panelMenuGlobal.SetActive(false);
  }

  void OnDisable()
  {
    panelWarlobby.SetActive(true);
    panelMenuGlobal.SetActive(true);

  }
}
