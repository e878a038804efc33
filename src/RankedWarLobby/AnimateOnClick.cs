using UnityEngine;

public class AnimateOnClick : MonoBehaviour
{
    void OnMouseDown()
    {
        if (UICamera.currentCamera == null)
            return;

        //Raycast if there is a hit means we touch outside the card -> return
        if (Physics.Raycast(UICamera.currentCamera.ScreenPointToRay(Input.mousePosition)))
            return;
        var anim = GetComponent<Animator>();
        if (!anim)
            return;

        //test if the animator is at "idle" state
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("idle"))
        {
            //Play the animation because we are in idle mode
            anim.SetTrigger("Unlock");
        }
    }
}
