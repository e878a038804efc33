/*
 * Drives the character bar's Animator from the hero selected in the deploy HUD. Each frame it
 * reports whether an active hero is selected, along with that hero's frozen, stunned and shoved
 * states. It also fires a trigger when the selection jumps directly from one hero to another.
 */
using System.Collections.Generic;
using Lanes;
using Messages;
using UnityEngine;

public class Hud_CharBar : MonoBehaviour
{
    private Animator animator;
	public UISprite baseColor;
    private int paramIsHeroSelected;
    private int paramNewSelected;
    private int paramIsFrozen;
    private int paramIsStunned;
    private int paramIsShoved;

    /// <summary>
    /// Holds up to four HUD avatars, filled in the order of the player config's units.
    /// </summary>
    private Sprite[] icons = new Sprite[4];
    private Common.UnitType oldSelectedUnitType = Common.UnitType.None;
    
    void Awake()
    {
        animator = GetComponent<Animator>();
		if(!baseColor)
			baseColor = this.GetComponentInChildren<UISprite>();        
    }
    
    void Start()
    {
        LoadIcons();

        // Parameter hashes are set in Start, which Unity runs before the first Update reads them.
        paramIsHeroSelected = Animator.StringToHash("isHeroSelected");
        paramNewSelected = Animator.StringToHash("newSelected");
        paramIsFrozen = Animator.StringToHash("isFrozen");
        paramIsStunned = Animator.StringToHash("isStunned");
        paramIsShoved = Animator.StringToHash("isShoved");
    }

    private void LoadIcons()
    {
        int index = 0;
        List<UnitDescription> unitDescriptions = GameManager.Instance.GetPlayerConfig().units;
        foreach (UnitDescription unitDescription in unitDescriptions)
        {
            icons[index] = unitDescription.GetAvatarS(Lanes.Avatar.Hud);

            index++;
        }
    }
    
    void Update()
    {
        Common.UnitType selectedUnit = Hud_HeroDeploy.UnitSelected;

        if (selectedUnit != Common.UnitType.None && Hud_HeroDeploy.IsActive(selectedUnit))
        {
            animator.SetBool(paramIsHeroSelected, true);

            Hud_HeroDeploy hero = Hud_HeroDeploy.Get(selectedUnit);

            animator.SetBool(paramIsFrozen, hero.IsFrozen);
            animator.SetBool(paramIsStunned, hero.IsStunned);
            animator.SetBool(paramIsShoved, hero.IsShoved);
            

            // The trigger fires only when switching between two selected heroes, not on the first
            // selection after none.
            if (oldSelectedUnitType != Common.UnitType.None &&
                oldSelectedUnitType != selectedUnit)
            {
                animator.SetTrigger(paramNewSelected);
            }

            oldSelectedUnitType = selectedUnit;
        }
        else
        {
            // Clearing the previous unit means that re-selecting after a deselection does not fire
            // newSelected.
            oldSelectedUnitType = Common.UnitType.None;

            animator.SetBool(paramIsHeroSelected, false);
        }
    }
}
