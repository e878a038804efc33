using ServiceMessages;
using UnityEngine;

/// <summary>
/// Drag-and-drop item for a hero deploy button. Awake links it to the Hud_HeroDeploy on the same
/// object before base setup runs. Starting a drag selects the unit if it is not already active and
/// stops its Animator. Dropping on a surface that is not a deploy button deploys the powerup if the
/// unit is still active, and otherwise forwards a click to the CameraController.
/// </summary>
public class DragDropUnit : UIDragDropItem
{
	Hud_HeroDeploy hudCharacter;

	protected override void Awake()
	{
		hudCharacter = GetComponent<Hud_HeroDeploy>();
        if (hudCharacter)
        {
			hudCharacter.dragDrop = this;
        }
		base.Awake();
	}

	protected override void OnDragDropStart()
	{
		if (!Hud_HeroDeploy.IsActive(hudCharacter.UnitType))
		{
			hudCharacter.OnClick();
		}

		GetComponent<Animator>().enabled = false;
		base.OnDragDropStart();
	}

	protected override void OnDragDropRelease( GameObject surface )
	{
		base.OnDragDropRelease( surface );

        // Releasing over nothing or over another deploy button ends here without deploying.
        if(!surface || !hudCharacter || surface.GetComponent<Hud_HeroDeploy>() != null)
        {
            return;
        }

        if (!Hud_HeroDeploy.IsActive(hudCharacter.UnitType))
        {
            CameraController.Instance.OnClick();
        }
        else
        {
            GameManager.Instance.DeployPowerup(hudCharacter.UnitType);
        }
    }
}
