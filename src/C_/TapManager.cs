/*
 * Receives taps that no UI element handled, by registering as NGUI's fallThrough target. OnClick
 * raycasts from the main camera at the mouse position and ignores hits that are not tagged "Unit"
 * or are minions. Other hits are selected through VisualManager. The local player's own units also
 * toggle their hero deploy HUD and broadcast PLAYER_UNIT_CLICKED. UNIT_CLICKED is broadcast for
 * every selected unit. A SET_UNITS_CLICKABLE message switches tap handling on or off; the listener
 * is added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using Common;
using Messages;

public class TapManager : MonoBehaviour
{
    private VisualManager vm;
    private bool unitsClickable = true;
    
    void Awake()
    {
        vm = VisualManager.Instance;
        UICamera.fallThrough = this.gameObject;
        Messenger<Parameters>.AddListener(MessengerEventsEnum.SET_UNITS_CLICKABLE, OnSetUnitsClickable);
    }
    
    void OnDestroy()
    {
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.SET_UNITS_CLICKABLE, OnSetUnitsClickable);
    }
    
    public void OnClick()
    {
        if (!this.unitsClickable)
        {
            return;
        }

        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        RaycastHit hit;
        // Misses within 10000 units do nothing.
        if (Physics.Raycast(ray, out hit, 10000.0f))
        {
            var obj = hit.collider.gameObject;
            if (obj.tag == "Unit")
            {
                var model = obj.GetComponent<ModelConnection>();
                
                if (model != null)
                {
                    var unitType = model.model.unitType;
                    var team = model.model.team;
                    if (model.model.type == Common.GameObjectType.Minion)
                        return;

                    vm.SelectUnit(obj, true);

                    // Ownership is decided by comparing the model's owner with the local profile
                    // id.
                    bool isMyUnit = model.model.owner == GameManager.Instance.GetPlayerConfig().profile.id;
                    if (isMyUnit)
                    {
                        this.SetToggle(unitType, team);

                        var parameters = new Parameters();
                        parameters.Add("name", unitType.ToString());
                        Messenger<Parameters>.Broadcast(MessengerEventsEnum.PLAYER_UNIT_CLICKED, parameters);
                    }

                    Messenger<UnityEngine.GameObject, string>.Broadcast(MessengerEventsEnum.UNIT_CLICKED, obj, model.model.owner);
                }
                else
                {
                    Debug.LogWarning("no model connection found on " + obj.name);
                }
            }
        }
    }

    void SetToggle(UnitType unitType, PlayerTeam team)
    {
        var heroDeploy = Hud_HeroDeploy.Get(unitType);
        if (heroDeploy != null)
            heroDeploy.OnClick();
    }

    void OnSetUnitsClickable(Parameters eventParams)
    {
        // A missing "value" reads as false and turns tap handling off.
        this.unitsClickable = eventParams.ParseBool("value", false);
    }
}
