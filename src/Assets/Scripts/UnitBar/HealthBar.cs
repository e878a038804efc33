/*
 * Health bar that supplies its four serialized team colors to StatBar through the overrides. Each
 * frame it passes the model's health fraction and maximum hp to StatBar's bar and division logic.
 */
using UnityEngine;

public class HealthBar : StatBar
{
	[SerializeField]
	private Color playerColor = new Color(0.00f, 0.95f, 1.00f);
	[SerializeField]
	private Color enemyColor = new Color(1.00f, 0.06f, 0.00f);
	[SerializeField]
	private Color divisionPlayerColor = new Color(0.00f, 0.95f, 1.00f);
	[SerializeField]
	private Color divisionEnemyColor = new Color(1.00f, 0.06f, 0.00f);
	
	public override Color PlayerColor
	{
		get { return playerColor; }
		protected set { playerColor = value; }
	}
	public override Color EnemyColor
	{
		get { return enemyColor; }
		protected set { enemyColor = value; }
	}
	
	public override Color DivisionPlayerColor
	{
		get { return divisionPlayerColor; }
		protected set { divisionPlayerColor = value; }
	}
	public override Color DivisionEnemyColor
	{
		get { return divisionEnemyColor; }
		protected set { divisionEnemyColor = value; }
	}
	
	void Update ()
	{
		if(model != null) {
			// A maximum hp of zero or less gives 0 rather than dividing by it. For example, 30
			// health out of 120 hp gives 0.25.
			AdjustCurrentValue (model.Stats.hp <= 0 ? 0 : (float)model.health / model.Stats.hp);
			AdjustDivisionBars (model.Stats.hp);
			NormalizeDepths ();
		}
	}
}
