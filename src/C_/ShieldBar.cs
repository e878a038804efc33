/*
 * Shows a unit's shield as a stat bar. Inspector-set colors back the overridden StatBar color
 * properties, and Update recomputes the fill and division marks each frame once a model with a
 * ShieldComponent is present.
 */
using UnityEngine;

public class ShieldBar : StatBar
{
	[SerializeField] Color playerColor = new Color(0.3f, 0.6f, 0.9f);
	[SerializeField] Color enemyColor = new Color(0.3f, 0.6f, 0.9f);

	[SerializeField] Color divisionPlayerColor = new Color(0f, 0.95f, 1);
	[SerializeField] Color divisionEnemyColor = new Color(1, .06f, 0);

	public override Color PlayerColor { get { return playerColor; } protected set { playerColor = value; } }
	public override Color EnemyColor { get { return enemyColor; } protected set { enemyColor = value; } }

	public override  Color DivisionPlayerColor { get { return divisionPlayerColor; } protected set { divisionPlayerColor = value; } } 
	public override Color DivisionEnemyColor { get { return divisionEnemyColor; } protected set { divisionEnemyColor = value; } }

	void Update()
	{
		if (model != null)
		{
			var shieldComp = model.ShieldComponent;
			if (shieldComp != null)
			{
				// Uses the stat shield as the maximum while it is positive and not exceeded;
				// otherwise uses the larger of the current shield and hp. For example, stat 0, hp
				// 100, shield 30 gives max 100 and fill 0.3; shield 150 over stat 100 gives max
				// 150 and a full bar.
				var maxShield = (model.Stats.shield > 0) && (shieldComp.shield <= model.Stats.shield)
						? model.Stats.shield
						: Mathf.Max(shieldComp.shield, model.Stats.hp);

				// A zero or negative shield shows an empty bar.
				var shieldValue = shieldComp.shield > 0 ? shieldComp.shield / maxShield : 0;

				AdjustCurrentValue(shieldValue);
				AdjustDivisionBars(maxShield);

				NormalizeDepths();
			}
		}
	}
}
