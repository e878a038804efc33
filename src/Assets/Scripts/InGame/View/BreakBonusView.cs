/*
 * Shows a break bonus in the world and a two-bar HUD gauge above it, built from barsPrefab under
 * the UI camera. The view callbacks set the model, the bonus and a State value; each Update reads
 * the bonus hit points to fill the bars, decides whether the gauge is visible, spins the object in
 * every state but Waiting, and projects the gauge from the game camera onto the UI camera at the
 * anchor. OnViewStart must run before the first Update, since Update reads the bonus and the bars
 * it assigns.
 */
using UnityEngine;
using System.Collections;
using Common;
using GameObject = UnityEngine.GameObject;


public class BreakBonusView : MonoBehaviour, ViewInterface {
  public float timeToDestroy;
  Common.GameObject model;
  BreakBonus bonus;
  GameManager gameManager;

  Common.Globals Globals { get { return gameManager.Globals; } }
  
  Camera cameraUI;
  Camera cameraGame;
  public GameObject barsPrefab;
  public Transform anchor;
  DoubleBar bars;
  GenericBar barRed;
  GenericBar barBlue;
  State state;
  
  void Awake() {
    cameraUI = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
    cameraGame = NGUITools.FindCameraForLayer(gameObject.layer);

    // The gauge is parented to the UI camera's parent, not to this object, so it is positioned by
    // hand every frame and starts hidden.
    GameObject bar = NGUITools.AddChild(cameraUI.transform.parent.gameObject, barsPrefab);
    bar.name = "BreakBar_" + name;
    bar.SetActive(false);

    bars = bar.GetComponent<DoubleBar>();
       
    if (anchor == null)
      anchor = transform;
  }

  public void OnViewStart(ViewEventArgs args)
  {
    if (gameManager == null)
		  gameManager = FindObjectOfType<GameManager>();

    PlayerTeam playerSide = gameManager.GetPlayerTeam();
    // barRed holds the bar of the player's own team and barBlue the other one, whichever colour
    // the player is on.
    barRed = playerSide == PlayerTeam.Red ? bars.redBar : bars.blueBar;
    barBlue = playerSide != PlayerTeam.Red ? bars.redBar : bars.blueBar;

    model = args.target;
    bonus = model.BonusComponent as BreakBonus;

    transform.position = CoreGame.GameUtils.GetPosition(Globals, model.posx, model.lane);
    state = State.Waiting;

  }

  IEnumerator RemoveFromScene()
  {
    yield return new WaitForSeconds(timeToDestroy);
    gameObject.SetActive(false);
  }

  public void OnViewDestroyed(ViewEventArgs args)
  {
    // Dead hides the gauge but keeps the spin; the object deactivates after timeToDestroy seconds.
    state = State.Dead;
    StartCoroutine(RemoveFromScene());
  }

  public void OnViewBonusActivate(ViewEventArgs args) {
    state = State.Charged;
  }

  public void OnViewDeploy(ViewEventArgs args) {
    state = State.Deployed;
  }

  public void OnViewCharge(ViewEventArgs args) {
    Debug.Log(string.Format("{0} deploys {1}", name, model.PowerupComponent.GetActivePowerup().id));
  }

  public void OnViewIdle(ViewEventArgs args) {
    
  }
	
	public void OnViewAttack(ViewEventArgs args) {
	}

  public void OnViewWalk(ViewEventArgs args) {
  }

  public void OnViewStunnedBegin(ViewEventArgs args) {
  }

  public void OnViewStunnedEnd(ViewEventArgs args) {
  }

  public void OnViewTeleport(ViewEventArgs args) {
  }

  public void OnViewShovedBegin(ViewEventArgs args) {
  }

  public void OnViewShovedEnd(ViewEventArgs args) {
  }

  public void OnViewProjectile(ViewEventArgs args) {
  }

  public void OnViewAttackIdle(ViewEventArgs args) {}

  public void OnViewRideEnd(ViewEventArgs args) {
    
  }

  public void OnViewEvadeBegin(ViewEventArgs args) {
    
  }

  public void OnViewEvadeEnd(ViewEventArgs args) {

  }

  public void OnViewStatModifierEnd(ViewEventArgs args) {

  }

  public void OnRemoved()
  {
  }

  enum State  {
    Waiting,
    Charged,
    Deployed,
    Dead
  }

  void Update() {
    
    bool barActive = false;
    float barRotation = 0;
    
    // With Hp at zero or below no state is handled, so the gauge hides and the object stops
    // spinning.
    if (bonus.Hp > 0)
    {
      // Latches once either side's hit points differ from Hp and never resets, so a Waiting gauge
      // stays shown after the first change.
      if (!touched)
        touched = (bonus.RedHP != bonus.Hp || bonus.BlueHP != bonus.Hp);

      switch (state)
      {
        case State.Waiting:
          barActive = touched;

          // Each bar is filled from the opposite colour's hit points over Hp.
          barRed.AdjustCurrentValue(bonus.BlueHP / bonus.Hp);
          barBlue.AdjustCurrentValue(bonus.RedHP / bonus.Hp);
          barRed.AdjustDivisionBars(bonus.Hp);
          barBlue.AdjustDivisionBars(bonus.Hp);

          break;
        case State.Charged:
          barActive = true;
          barRotation = 90f;

          barRed.AdjustCurrentValue(bonus.BlueHP / bonus.Hp);
          barBlue.AdjustCurrentValue(bonus.RedHP / bonus.Hp);
          barRed.AdjustDivisionBars(bonus.Hp);
          barBlue.AdjustDivisionBars(bonus.Hp);

          break;
        case State.Deployed:

          barActive = false;
          barRotation = 90f;
          break;
        case State.Dead:

          barActive = false;
          barRotation = 90f;
          break;
      }                  
    }

    PlaceOnAnchor(barActive, bars.gameObject, anchor);
    transform.rotation *= Quaternion.AngleAxis(Time.deltaTime * barRotation, Vector3.up);      
  }

  bool touched;

  void PlaceOnAnchor(bool active, GameObject obj, Transform anchor) {
    // The gauge counts as on screen only when the anchor is in front of the game camera and
    // strictly inside the viewport.
    var viewPort = cameraGame.WorldToViewportPoint(anchor.position);

    bool onScreen = viewPort.z > 0 && viewPort.x > 0 && viewPort.x < 1 && viewPort.y > 0 && viewPort.y < 1;
    if (active && gameObject.activeSelf && onScreen) {
      viewPort.z = -cameraUI.transform.position.z;
      obj.transform.position = cameraUI.ViewportToWorldPoint(viewPort);
      obj.gameObject.SetActive(active);
    } else {
      obj.gameObject.SetActive(false);
    }
  }

}
