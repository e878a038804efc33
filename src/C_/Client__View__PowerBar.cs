/*
 * Drives a progress bar for the powerup at one position in a unit's chain of active powerups.
 * Initialize stores the model and that chain index, MustShow decides whether the bar should be
 * visible, and Unity's per-frame Update turns the model's PowerupComponent state into a fraction
 * for AdjustCurrentValue. Update also switches the overlay between the charge and discharge
 * colors. GetPowerupTime supplies the summed charge and recover times of the powerups ahead in the
 * chain. Until Initialize runs, model is null, so MustShow returns false and Update leaves the bar
 * untouched.
 */
using UnityEngine;
using Common;
using Messages;
using System;
using System.Linq;

public class PowerBar : GenericBar
{
    public UISprite overlay;
    Common.GameObject model;
    int powerupChainNumber;

    public void Initialize(Common.GameObject model, int powerupChainNumber)
    {
        this.model = model;
        this.powerupChainNumber = powerupChainNumber;
    }

    /// <summary>
    /// Returns true only while the model's unit type is the hero selected in Hud_HeroDeploy and its
    /// powerup component is attacking. Any state not listed in the switch falls through to false.
    /// </summary>
    public bool MustShow()
    {
        if (model != null && model.unitType == Hud_HeroDeploy.UnitSelected)
        {
            var powerups = model.PowerupComponent;
            if (powerups.Attacking)
            {
                // At this bar's own depth the state decides. An earlier depth still counts as
                // upcoming, so the bar shows; a later depth hides it.
                if (powerups.Depth == powerupChainNumber)
                    switch(powerups.CurrentState)
                    {
                        case PowerupComponent.State.Charging:
                            return true;

                        case PowerupComponent.State.Deploying:
                        case PowerupComponent.State.Recovering:
                            var deployingPowerup = powerups.GetPowerup(PowerType.Active, powerupChainNumber);
                            var stateTime = powerups.GetStateTimeLeft();

                            // Repeating powerups hide once they deploy. Others stay visible if
                            // they have a "fraction" parameter, or while recover minus the state's
                            // time left is within ChargedPowerBarTime. For example, recover 2 with
                            // 1.5 s left gives 0.5.
                            return !Parameter.Has(deployingPowerup.parameters, "repeat") && 
                                   (Parameter.Has(deployingPowerup.parameters, "fraction") || deployingPowerup.recover - stateTime <= ViewEffectsData.ChargedPowerBarTime);
                    }
                else
                    return powerups.Depth < powerupChainNumber;
            }
        }

        return false;
    }

    void Update()
    {
        if (model != null)
        {
            var powerups = model.PowerupComponent;
            if (powerups != null && powerups.Attacking)
            {
                var powerupInChain = powerups.GetPowerup(PowerType.Active, powerupChainNumber);
                
                // Sums charge plus recover, despite the name, for every powerup before the current
                // depth. At depth 0 the range 0..-1 is empty and gives 0.
                var recoverTimeBeforePowerup = GetPowerupTime(powerups, 0, powerups.Depth - 1);
                // Covers the current depth up to the powerup before this one, including the full
                // times of the one now running. This sum is empty, and so 0, once the depth
                // reaches this bar's index.
                var totalRecoverTimeBeforeAndMaybeIncludingPowerup = GetPowerupTime(powerups, powerups.Depth, powerupChainNumber - 1);
                // The whole time from chain start until this powerup finishes charging. For
                // example, powerups 0 and 1 each with charge 1 and recover 2, bar index 1, depth
                // 0: 1 + 0 + 3 = 4.
                var totalChargeAndRecoverTimeIncludingPowerup = powerupInChain.charge + recoverTimeBeforePowerup + totalRecoverTimeBeforeAndMaybeIncludingPowerup;

                if (powerups.Depth < powerupChainNumber)
                {
                    var chargeBeingDoneBeforeTimeLeft = 0f;

                    var powerupBeingDone = powerups.GetPowerup(PowerType.Active, powerups.Depth);
                    var chargeRecoverTimeLeft = powerups.GetStateTimeLeft();

                    switch (powerups.CurrentState)
                    {
                        case PowerupComponent.State.Charging:
                            // Elapsed charge is the full charge minus the time left in the state.
                            chargeBeingDoneBeforeTimeLeft = powerupBeingDone.charge - chargeRecoverTimeLeft;
                            break;

                        case PowerupComponent.State.Recovering:
                            // While recovering, the running powerup's charge counts as done and
                            // only its recover time is partial.
                            recoverTimeBeforePowerup += powerupBeingDone.charge;
                            chargeBeingDoneBeforeTimeLeft = powerupBeingDone.recover - chargeRecoverTimeLeft;
                            break;

                        case PowerupComponent.State.Deploying:
                            // While deploying, the charge counts as done and no recover time has
                            // elapsed yet.
                            recoverTimeBeforePowerup += powerupBeingDone.charge;
                            break;
                    }

                    if (overlay)
                        overlay.color = ViewEffectsData.ColorData.PowerupBarCharge;

                    // Continuing the example with depth 0 recovering and 0.5 s left: (1.5 + 1) / 4
                    // = 0.625. The total was fixed before the += above, so it still reads 4.
                    AdjustCurrentValue((chargeBeingDoneBeforeTimeLeft + recoverTimeBeforePowerup) / totalChargeAndRecoverTimeIncludingPowerup);
                }
                else if (powerups.Depth == powerupChainNumber)
                {
                    switch (powerups.CurrentState)
                    {
                        case PowerupComponent.State.Charging:
                            var chargeTimeLeft = powerups.GetStateTimeLeft();

                            // After a repeating powerup has fired at least once, the bar drains
                            // over the remaining cooldowns instead of filling.
                            if (Parameter.Has(powerupInChain.parameters, "repeat") && powerups.RepeatCount > 0)
                            {
                                if (overlay)
                                    overlay.color = ViewEffectsData.ColorData.PowerupBarDischarge;

                                var coolDown = Parameter.ParseFloat(powerupInChain.parameters, "repeat_cooldown", 1.0f);

                                var coolDownTimeForAll = coolDown * Parameter.ParseInt(powerupInChain.parameters, "repeat", 1);
                                var coolDownsTimeDone = coolDown * (float)(powerups.RepeatCount - 1.0f);
                                var timeLeftBeforeNextCooldown = coolDown - chargeTimeLeft;

                                // For example, repeat 3, cooldown 1, RepeatCount 2 and 0.25 s
                                // left: 1 - (1 + 0.75) / 3 ≈ 0.42.
                                AdjustCurrentValue(1.0f - (coolDownsTimeDone + timeLeftBeforeNextCooldown) / coolDownTimeForAll);
                            }
                            else
                            {
                                if (overlay)
                                    overlay.color = ViewEffectsData.ColorData.PowerupBarCharge;

                                // Reaches 1 exactly when chargeTimeLeft hits 0, because at this
                                // depth the total is charge + recoverTimeBeforePowerup.
                                AdjustCurrentValue((powerupInChain.charge - chargeTimeLeft + recoverTimeBeforePowerup) / totalChargeAndRecoverTimeIncludingPowerup);
                            }
                            break;

                        case PowerupComponent.State.Deploying:
                            if (overlay)
                                overlay.color = ViewEffectsData.ColorData.PowerupBarDischarge;

                            AdjustCurrentValue(1.0f);
                            break;

                        case PowerupComponent.State.Recovering:
                            var recoverTimeLeft = powerups.GetStateTimeLeft();

                            if (overlay)
                                overlay.color = ViewEffectsData.ColorData.PowerupBarDischarge;
                          
                            // Repeating or fractional powerups drain with the recover time left;
                            // all others stay full until the state changes.
                            if (Parameter.Has(powerupInChain.parameters, "repeat") || Parameter.Has(powerupInChain.parameters, "fraction"))
                            {
                                AdjustCurrentValue(recoverTimeLeft / powerupInChain.recover);
                            }
                            else
                            {
                                AdjustCurrentValue(1.0f);
                            }

                            break;

                    }
                }
            }
        }
    }

    /// <summary>
    /// Sums charge + recover over the inclusive index range from..to. It returns 0 when the range
    /// is empty, and also returns 0, not a partial sum, when to exceeds MaxActiveDepth.
    /// </summary>
    private float GetPowerupTime(PowerupComponent powerComp, int from, int to)
    {
        if (from <= to)
        {
            if (from <= powerComp.MaxActiveDepth && to <= powerComp.MaxActiveDepth)
                return Enumerable.Range(from, to - from + 1)
                                 .Select(n => powerComp.GetPowerup(Common.PowerType.Active, n))
                                 .Select(p => p.charge + p.recover)
                                 .Sum();
            else
                return 0f;
        }
        else
        {
            return 0f;
        }
    }
}
