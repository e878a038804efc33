/*
 * Lets the player cycle a clan banner's background, frame and icon through fixed numeric ranges.
 * Each step wraps around and redraws the three sprites. init loads a "bg-frame-icon" string,
 * saveBanner broadcasts the edited choice in the same format, and cancel hands the screen back to
 * the edit container.
 */
using UnityEngine;


public class ClanEditBanner : MonoBehaviour {

    private const string _frame = "frame_";
    private const string _icon = "icon_";
    private const string _bg = "bg_";

    public UISprite icon;
    public UISprite frame;
    public UISprite bg;

    public GameObject containerEdit;

    private int currentFrame;
    private int currentIcon;
    private int currentBg;



    #region listeners
    private void OnEnable()
    {

    }
    #endregion

    /// <summary>
    /// Expects at least three dash-separated integers. For example "4-2-5" gives bg 4, frame 2 and
    /// icon 5. Fewer parts or non-numeric text throws before show runs.
    /// </summary>
    public void init(string temporalBanner){
        // bg, frame, icon
        string[] ss = temporalBanner.Split('-');
        currentBg = int.Parse(ss[0]);
        currentFrame = int.Parse(ss[1]);
        currentIcon = int.Parse(ss[2]);
        show();
    }

    /// <summary>
    /// Each sprite name is its prefix plus the number, so icon 5 becomes "icon_5". Any sprite that
    /// is not assigned is skipped.
    /// </summary>
    private void show()
    {
        if(icon)
        {
            icon.spriteName = _icon + currentIcon.ToString();
        }
        if(frame)
        {
            frame.spriteName = _frame + currentFrame.ToString();
        }
        if(bg)
        {
            bg.spriteName = _bg + currentBg.ToString();
        }
    }

    /// <summary>
    /// Icons run from 1 to 7: stepping past 7 wraps to 1, and l_icon wraps 1 back to 7. Frames use
    /// 1 to 3 and backgrounds 1 to 13 in the same way.
    /// </summary>
    public void r_icon()
    {
        currentIcon++;
        if(currentIcon > 7)
            currentIcon = 1;
        show();
    }

    public void l_icon()
    {
        currentIcon--;
        if (currentIcon <= 0)
            currentIcon = 7;
        show();
    }

    public void r_frame()
    {
        currentFrame++;
        if(currentFrame > 3)
            currentFrame = 1;
        show();
    }
    
    public void l_frame()
    {
        currentFrame--;
        if (currentFrame <= 0)
            currentFrame = 3;
        show();
    }

    public void r_bg()
    {
        currentBg++;
        if(currentBg > 13)
            currentBg = 1;
        show();
    }

    public void l_bg()
    {
        currentBg--;
        if (currentBg <= 0)
            currentBg = 13;
        show();
    }
    

    /// <summary>
    /// The string has the same order that init parses, so the listener gets a value init can read
    /// back.
    /// </summary>
    public void saveBanner()
    {
        string temporalBanner = currentBg.ToString() + "-" + currentFrame.ToString() + "-" + currentIcon.ToString();

        Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_BANNER_SELECTED, temporalBanner);
    }
    public void cancel()
    {
        gameObject.SetActive(false);
        containerEdit.SetActive(true);
    }


}
