/*
 * Draws evenly spaced division marks on an NGUI slider bar and keeps the drawing depths of all
 * enabled bars ordered by vertical position. Awake hides the division prefabs and finds the
 * backdrop and slider. AdjustDivisionBars then creates, moves and shows or hides marks for a stat
 * value. NormalizeDepths, called by derived classes, sorts the shared static list of enabled bars
 * at most once per frame and gives each bar its own band of depths.
 */
using UnityEngine;
using System.Collections.Generic;
using Lanes;

public class GenericBar : MonoBehaviour
{
    /// <summary>
    /// Shared by every bar: OnEnable adds to it, OnDisable removes from it, and NormalizeDepths
    /// sorts it and drops destroyed entries.
    /// </summary>
    protected static BetterList<GenericBar> list = new BetterList<GenericBar>();
    protected bool awoken { get; private set; }

    [Tooltip("0 = do not use")]
    public int bigDivisionEvery = 4;

    public int divisionAmount = 250;
    public GameObject divisionPrefab;
    public GameObject divisionBigPrefab;
    protected UISlider slider;

    [Comment("If none, it's set to child \"Backdrop\"")]
    public UISprite backdrop;

    public bool depthSort = true;
    private List<GameObject> divisions = new List<GameObject>();

    protected void Awake()
    {
        // Without a big prefab the ordinary one is used for every mark; both prefabs are
        // deactivated so they stay hidden as templates.
        if (divisionBigPrefab == null) divisionBigPrefab = divisionPrefab;
        if (divisionPrefab) divisionPrefab.SetActive(false);
        if (divisionBigPrefab) divisionBigPrefab.SetActive(false);

        if (backdrop == null)
        {
            Transform backdropChild = transform.Find("Backdrop");
            if (backdropChild != null) backdrop = backdropChild.GetComponent<UISprite>();
        }
        slider = GetComponent<UISlider>();

        awoken = true;
    }

    public void AdjustCurrentValue (float value)
    {
        this.slider.value = value;
        
    }

    public void AdjustDivisionBars(float stat)
    {
        if (divisionAmount == 0)
            return;

        // One mark per full divisionAmount below the stat, and subtracting 0.01 stops an exact
        // multiple from adding a mark. For example, stat 1000 with amount 250 gives 999.99 / 250 =
        // 3.99, truncated to 3 marks.
        int newDivisions = (int)((stat - 0.01f) / divisionAmount);

        // Marks sit at (i + 1) * spacing of the background width from its left edge, so 3 marks
        // land at 1/3, 2/3 and 3/3.
        float spacing = (1.0f / newDivisions);

        // Marks are only rebuilt when the count changes; the list never shrinks, and surplus marks
        // are deactivated and reused later.
        if (newDivisions != divisions.Count)
        {
            UIWidget background = slider.backgroundWidget;
            int backgroundWidth = background.width;

            // Left edge of the background, taken as its local x minus half its width.
            float zeroPosition = background.transform.localPosition.x - backgroundWidth * 0.5f;
            float width = backgroundWidth;

            //create the missing divisions
            int i;
            GameObject division;
            for (i = divisions.Count; i < newDivisions; ++i)
            {
                // Every bigDivisionEvery-th mark (i = 3, 7, ... for a value of 4) uses the big
                // prefab, and this choice is fixed when the mark is first created.
                division = NGUITools.AddChild(this.gameObject, bigDivisionEvery == 0 || (i + 1) % bigDivisionEvery != 0 ? divisionPrefab : divisionBigPrefab);
                
                if (!division) continue;

                divisions.Add(division);
                division.name = "division_" + i.ToString();
            }
            for (i = 0; i < newDivisions; ++i)
            {
                division = this.divisions[i];
                division.transform.localPosition = new Vector3(zeroPosition + width * spacing * (i + 1), 0, 0);
                division.SetActive(true);
            }
            for (; i < divisions.Count; ++i)
            {
                this.divisions[i].SetActive(false);
            }
        }
    }

    public void RemoveFromList()
    {
        list.Remove(this);
    }

    void OnDisable()
    {
        RemoveFromList();
    }

    void OnEnable()
    {
        list.Add(this);
    }

    static int lastFrame = 0;
    protected static void NormalizeDepths()
    {
        // Only sort the list once per frame
        if (Time.frameCount != lastFrame)
        {
            lastFrame = Time.frameCount;

            int size = list.size;

            if (size > 0)
            {
                list.Sort(FullCompareFunc);

                // Walking backwards lets RemoveAt drop destroyed entries, which the sort places
                // last, without shifting indices not yet visited.
                for (int i = size - 1; i >= 0; --i)
                {
                    if (list[i] == null)
                    {
                        list.RemoveAt(i);
                    }
                    else if (list[i].depthSort)
                    {
                        UISlider bar = list[i].slider;
                        // Each bar gets a band of depths starting at 49 + 2i, so the bar with the
                        // lowest local y (highest index after sorting) draws on top. For example,
                        // i = 2 gives backdrop 53, background 54, foreground 55 and marks 56.
                        if (list[i].backdrop != null) list[i].backdrop.depth = (49 + (i * 2));

                        if (bar != null)
                        {
                            bar.backgroundWidget.depth = 50 + (i * 2);
                            bar.foregroundWidget.depth = 51 + (i * 2);
                        }

                        foreach (GameObject division in list[i].divisions)
                        {
                            division.GetComponent<UIWidget>().depth = 52 + (i * 2);
                        }
                    }
                }
            }
        }
    }

    public static int FullCompareFunc(GenericBar left, GenericBar right)
    {
        // Sorts by descending local y, with nulls placed last.
        if (left == null) return 1;
        if (right == null) return -1;
        if (left.transform.localPosition.y > right.transform.localPosition.y) return -1;
        if (left.transform.localPosition.y < right.transform.localPosition.y) return 1;

        return 0;
    }
}
