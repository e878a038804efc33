using UnityEngine;


/** This class manage the hero interaction and animation 
 * It has different message functions needed to manage the commands sent by
 * the animator event parser
 */
public class ProfileHeroController : MonoBehaviour {
	/// <summary>
	/// Scales horizontal drag pixels into rotation degrees.
	/// </summary>
	private float mult = 0.01f;
	
	private Vector3 lastPos;
    private Vector3 clickPos;
    private Vector3 delta;
    float incrAng = 0f;
    
    private Animator m_animator;
	private int powerUpTrigger;

    private float dist;
    private float velX = 0;
    private float smoothTime = 0.3f;

    private bool bClicked;
    
    private CapsuleCollider m_collider;


    public Material[] materials;

    
	/// <summary>
	/// Compared against fullPathHash, so it must match layer and state name exactly.
	/// </summary>
	static readonly int idle2State = Animator.StringToHash("Base Layer.idle 2");

	
	// Use this for initialization
	void Start () {
		m_animator = GetComponent<Animator>();
		m_collider = GetComponent<CapsuleCollider>();
		m_collider.radius = GetColliderRadius();
	}

	



	/// <summary>
	/// radius = min(halfHeight * scaleY * 2.5 - 4, 10). Half height 3 at scale 1 gives 3.5, and
	/// half height 6 is capped at 10.
	/// </summary>
	private float GetColliderRadius()
	{
		float hwFactor;		
		Bounds sMeshBounds  = GetComponentInChildren<SkinnedMeshRenderer>().bounds;
		hwFactor = sMeshBounds.extents.y; 		// extent.y = height / 2		
		hwFactor *= transform.localScale.y; 	//scale the collider radius
		
		hwFactor *= 2.5f;
		hwFactor -= 4;
		
		hwFactor = Mathf.Min(hwFactor, 10);
		
		return hwFactor;
	}
    

    public void SaveMaterialReferences(Material[] _materials){
		materials = _materials; 
	}


	/// <summary>
	/// Any other value leaves the previous trigger in place.
	/// </summary>
	public void ChangeAnimation(MinionView.PowerUpParam powerUpParam){
		if (powerUpParam == MinionView.PowerUpParam.PowerUp){
			powerUpTrigger = Animator.StringToHash("PowerUp");
		
		}else if (powerUpParam == MinionView.PowerUpParam.PowerUpB){
			powerUpTrigger = Animator.StringToHash("PowerUpB");
		
		}else if (powerUpParam == MinionView.PowerUpParam.PowerUpC){
			powerUpTrigger = Animator.StringToHash("PowerUpC");
		}

	}


	
    //in un dispositivo mobile sostenendo il proprio dito sull'unità farà rotare l'unità verso la direzione dove viene mosso il dito
    void OnMouseDown() 
    {
         if (PanelHeaderManager.instance.bClickableUnit)
        {
		    lastPos = Input.mousePosition;
            // clickPos is kept so OnMouseUp can measure the whole drag.
            clickPos = Input.mousePosition; //save lastPos on first click
            bClicked = true;
        }
    }

    void Update() {
	  // Needs both the mouse button and at least one NGUI touch.
	  if ( Input.GetMouseButton(0) && UICamera.activeTouches.Count > 0) { //if user is clicking - same as if(Input.GetMouseButton(0))

            GameObject obj = !Application.isMobilePlatform ? UICamera.hoveredObject : UICamera.activeTouches[0].current;

            if (bClicked)
            {
                if (obj == null || obj.name == "UI Root") //check that the user did not click on any interactable ui element
                {
                    float oldInc = incrAng;

                    delta = Input.mousePosition - lastPos;
                    // About 0.573 degrees per pixel, so a 10 pixel drag gives about 5.7 degrees.
                    incrAng = delta.x * Mathf.Rad2Deg/* 57.29578 */ * mult;

                    // Keeps 70% of the new step and 30% of the previous one.
                    incrAng = Mathf.Lerp(incrAng, oldInc, smoothTime);
                    lastPos = Input.mousePosition;
                }
            }
        }
        
            // Runs every frame, even without input, so any spin decays to zero over about
            // smoothTime seconds.
            incrAng = Mathf.SmoothDamp(incrAng, 0, ref velX, smoothTime);
            // Subtracted, so a rightward drag turns the unit the negative way around Y.
            transform.eulerAngles -= new Vector3(0, incrAng, 0); // rotation
        
    }

    //on mobile we play the animation when the user releases the unit, if he did not rotate it with its finger
    void OnMouseUp() {
        GameObject obj = !Application.isMobilePlatform ? UICamera.hoveredObject : UICamera.activeTouches[0].current;
        if (PanelHeaderManager.instance.bClickableUnit)
        {
            if (obj == null || obj.name == "UI Root") //check that the user did not click on any interactable ui element
            {
                dist = Vector3.Distance(clickPos, lastPos); //distance traveled on screen (no matter where obj is)

                // Movement under 5 pixels counts as a tap, not a drag.
                if (dist < 5f) //if the finger has not traveled a great distance
                {
                    // Only the "idle 2" state plays the power-up trigger. Any other state advances
                    // to the next animation.
                    if (m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == idle2State)
                        m_animator.SetTrigger(powerUpTrigger);
                    else
                        m_animator.SetTrigger("NextAnim");
                }
            }
        }
        // Cleared on every release, so a drag always needs a fresh OnMouseDown on the unit.
        bClicked = false;
    }

    


    #region animatorMessageRecievers
    /// <summary>
    /// These receivers only need to exist so animation events that name them find a method.
    /// </summary>
    public void PlayAnimSound (string particleName){

	}
	
	public void PlayParticle(string particleName){
		
	}
	public void PlayAnimParticle(string particleName){
		
	}
	public void StopParticle(string particleName){
		
	}

	public void OnAttack (string particleName){

	}
	
	public void EnableGameObjectKeep(string objectName){

	}
	
	public void EnableGameObject (string objectName){

	}
	
	public void DisableGameObject (string objectName){
		
	}

	public void SetMaterialEffect(string effectName){

	}
	#endregion
	
}
