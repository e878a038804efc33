/*
 * Base for bars tied to a unit model that tint themselves by team. Initialize stores the model and
 * applies player or enemy colors to the slider and division prefabs. Subclasses override the four
 * color properties; the auto-properties here default to default(Color).
 */
using UnityEngine;
using Common;

public class StatBar : GenericBar
{
    public Common.GameObject model;
    public virtual Color PlayerColor { get; protected set; }
    public virtual Color EnemyColor { get; protected set; }

    public virtual Color DivisionPlayerColor { get; protected set; }
    public virtual Color DivisionEnemyColor { get; protected set; }

    public void Initialize(Common.GameObject _model)
    {
        model = _model;
        Initialize(model.team);
    }

    public void Initialize(Common.PlayerTeam team)
    {

        // Runs Awake directly when the inherited awoken flag is still false, as happens on an
        // object that has not been activated yet.
        if (!awoken)
            Awake();

        // The local player's team gets player colors; every other team, including none, gets enemy
        // colors.
        if (team == GameManager.Instance.GetPlayerTeam())
        {
            if (slider)
                slider.foregroundWidget.color = PlayerColor;

            if (divisionPrefab)         
                divisionPrefab.GetComponent<UISprite>().color = DivisionPlayerColor;

            if (divisionBigPrefab)         
                divisionBigPrefab.GetComponent<UISprite>().color = DivisionPlayerColor;
        } else
        {
            if (slider)
                slider.foregroundWidget.color = EnemyColor;
	        if (divisionPrefab)         
			    divisionPrefab.GetComponent<UISprite>().color = DivisionEnemyColor;

	        if (divisionBigPrefab)         
			    divisionBigPrefab.GetComponent<UISprite>().color = DivisionEnemyColor;
        }
    }
}
