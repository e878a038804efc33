/*
 * Links a row of buttons to the panels of a centred horizontal scroll view by index. A click
 * centres the matching panel and highlights its button at once. When scrolling stops, the centred
 * panel is looked up again, so swipes and clicks end in the same state. buttons_status remembers
 * the value last played on each button, so tweens replay only on change.
 */
using System.Collections;
using UnityEngine;

public class MenuHorizontalManager : MonoBehaviour
{
#region Attributes
    public GameObject grid;
    public UIScrollView scroll;

    public GameObject[] panels;
    public UIButton[] buttons;
    const int buttonActive = 32;
    const int buttonDeactive = 33;

    UICenterOnChild centerOnChild;

    private int currentPanel;
#endregion

#region Setup
    System.Collections.Generic.List<int> buttons_status;

    void OnEnable()
    {
        centerOnChild = grid.GetComponent<UICenterOnChild>();
        scroll.onStoppedMoving += scrollFinished;

        initButtons(buttons);
        // Starting at -1 makes the first scrollFinished update the buttons whenever a panel is
        // centred.
        currentPanel = -1;

        StartCoroutine(setupInitialPosition());
    }

    void OnDisable()
    {
        scroll.onStoppedMoving -= scrollFinished;
    }

    void initButtons(UIButton[] buttons)
    {
        buttons_status = new System.Collections.Generic.List<int>();
		
        for (int i = 0; i < buttons.Length; i++)
        {
            // Each delegate carries its button's index as its parameter, so button i centres
            // panels[i].
            EventDelegate ed = new EventDelegate(this, "OnButtonClick");
            ed.parameters[0].value = i;
            EventDelegate.Set(buttons[i].onClick, ed);
			
            // Every button starts marked inactive, so the first activateButton plays only the
            // active tween on the selected button.
            buttons_status.Add(buttonDeactive);
        }
    }
#endregion

#region Button Callbacks
    void OnButtonClick(int i)
    {
        centerOnChild.CenterOn(panels[i].transform);

        activateButton(i);
    }
#endregion 

    void activateButton(int i)
    {
        // -1 means no panel is centred, and the buttons are left as they are.
        if (i == -1) return;

        for (int j = 0; j < buttons.Length; j++)
        {
            int new_anim = (j == i ? buttonActive : buttonDeactive);
            if (buttons_status[j] != new_anim)
            {
                buttons_status[j] = new_anim;
                PlayTweens.ResetAndPlay(buttons[j].gameObject, new_anim);
            }
        }
    }

    void scrollFinished()
    {
        int i = -1;
        for (int j = 0; j < panels.Length; j++)
        {
            if (panels[j] == centerOnChild.centeredObject)
            {
                i = j;
            }
        }

        if (currentPanel != i)
        {
            activateButton(i);
            currentPanel = i;
        }
    }

#region Auxliar functions
    IEnumerator setupInitialPosition()
    {
        yield return new WaitForEndOfFrame();
        scrollFinished();
    }
#endregion
}
