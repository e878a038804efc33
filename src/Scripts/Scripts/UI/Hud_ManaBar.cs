/*
 * Draws one segment of a segmented mana bar, where manaID is this segment's index. All segments
 * share static mana state, which the first segment to update in a frame refreshes from
 * GameManager. Each segment then derives its own width, colour and Animator flags from that shared
 * value.
 */
using UnityEngine;

using Common;

public class Hud_ManaBar : MonoBehaviour {
    public UISprite manaBar;
    public int manaID;
    /// <summary>
    /// Static, so it is shared by every segment; it records the frame in which the shared mana and
    /// tier were last refreshed.
    /// </summary>
    static int frameTime = -1;

    private Animator animator;
    private int paramIsLocked;
    private int paramIsFull;
    private int maxWidth;
    /// <summary>
    /// Shared displayed mana. It eases down towards the player's real mana, so it can lag behind
    /// it.
    /// </summary>
    static float manaEnergy;
    static int currentTier;
    
	// Use this for initialization
	void Awake () {
        animator = GetComponent<Animator>();
        paramIsLocked = Animator.StringToHash("isLocked");
        paramIsFull = Animator.StringToHash("isFull");

        // Captures the sprite's authored width once, as the full width before Update starts
        // changing manaBar.width.
        if (maxWidth == 0)
        {
            maxWidth = manaBar.width;
        }
        // Every segment's Awake resets the shared displayed mana to 0, so the bar starts empty.
        manaEnergy = 0;
    }

    void Update()
    {
        Common.Simulation sim = GameManager.Instance.GetSimulation();
        Vector3 newScale = Vector3.one;
        int barWidth = maxWidth;

        if (sim != null) {

            // Only the first segment to call this in a frame does the refresh; the later segments
            // reuse the shared values.
            UpdateTick();

            float fractionalManaEnergy = manaEnergy;
            int wholeManaEnergy = (int)fractionalManaEnergy;
            int maximumEnergyTier = currentTier;

            // Segments below the whole part are full, the segment at the whole part shows the
            // fraction, and higher segments are empty. For example, with mana 2.4 and maxWidth
            // 100, segments 0 and 1 get width 100, segment 2 gets 40 and segment 3 gets 0.
            if (manaID < wholeManaEnergy)
            {
                barWidth = maxWidth;
            }
            else if (manaID == wholeManaEnergy)
            {
                float remainder = fractionalManaEnergy - wholeManaEnergy;
                if (remainder >= 1f)
                {
                    barWidth = maxWidth;
                }
                else
                {
                    float floatBarWidth = Mathf.Lerp(0f, maxWidth, remainder);
                    barWidth = (int)floatBarWidth;
                }
            }
            else
            {
                barWidth = 0;
            }

            // A partly filled segment takes its colour from the charging gradient at its fill
            // fraction, and a full segment takes the full colour.
            Color manaBarColor = barWidth < maxWidth ?
                ViewEffectsData.ColorData.ManaChargingColor.Evaluate((float)barWidth / maxWidth) :
                ViewEffectsData.ColorData.ManaFullColor;

            manaBar.color = manaBarColor;
            animator.SetBool(paramIsFull, barWidth >= maxWidth);
            // A segment is locked when its index is more than one above the tier; with tier 1,
            // segments 3 and up are locked.
            animator.SetBool(paramIsLocked, manaID > maximumEnergyTier + 1);
            
        }
        else
        {
            barWidth = 0;
            ViewEffectsData.ColorData.ManaChargingColor.Evaluate(0f);
        }

        // A width below the sprite's minimum is shown by shrinking the x scale instead. With
        // minWidth 10 and barWidth 4, the scale is 0.4.
        if (barWidth < manaBar.minWidth)
        {
            newScale.x = Mathf.Lerp(0f, 1f, (float)barWidth / manaBar.minWidth);
        }
        manaBar.transform.localScale = newScale;
        manaBar.width = barWidth;
    }

    private void UpdateTick()
    {
        if (frameTime != Time.frameCount)
        {
            frameTime = Time.frameCount;
            float playerManaEnergy = GameManager.Instance.GetPlayerMana();
            // Broadcasts the tutorial event on the frame when real mana reaches 1 while the shared
            // displayed mana is still below 1.
            if (manaEnergy < 1 && playerManaEnergy >= 1)
            {
                Common.Parameters parameters = new Common.Parameters();
                Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_MANA_BAR_PORTION_FILLED, parameters);
            }

            // A rise in real mana is shown at once. A drop is eased with SpringLerp, so the bar
            // drains smoothly.
            manaEnergy = manaEnergy < playerManaEnergy ? playerManaEnergy : NGUIMath.SpringLerp(manaEnergy, playerManaEnergy, 1f, Time.deltaTime);
            currentTier = GameManager.Instance.GetPlayerTier();
        }
    }

}
