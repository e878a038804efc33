// Stand-in for NGUI's controls (UIToggle, UIInput, UISlider, UITextList, TypewriterEffect): they keep their value and update their label; an input tells what is typed and submitted.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    static readonly List<UIToggle> list = new List<UIToggle>();

    public static UIToggle current;

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set { if (group == 0 || value) Set(value); }
    }

    void OnEnable() { list.Add(this); }

    void OnDisable() { list.Remove(this); }

    void OnClick()
    {
        if (enabled) value = !value;
    }

    public void Set(bool state)
    {
        if (mIsActive == state) return;
        if (state && group != 0)
        {
            foreach (UIToggle other in list.ToArray())
            {
                if (other != this && other.group == group) other.Set(false);
            }
        }
        mIsActive = state;
        UIToggle previous = current;
        current = this;
        EventDelegate.Execute(onChange);
        current = previous;
    }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public UILabel label;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue = "";

    // What is typed shows on the label and is told to onChange.
    public string value
    {
        get { return mValue; }
        set
        {
            string text = value ?? "";
            if (mValue == text) return;
            mValue = text;
            if (label != null) label.text = text;
            Execute(onChange);
        }
    }

    // The keyboard's Enter (or Done) while the field is on the screen.
    public void Submit()
    {
        if (NGUITools.GetActive(this)) Execute(onSubmit);
    }

    void Execute(List<EventDelegate> list)
    {
        current = this;
        EventDelegate.Execute(list);
        current = null;
    }

    public bool isSelected
    {
        get { return UICamera.selectedObject == gameObject; }
        set
        {
            if (value) UICamera.selectedObject = gameObject;
            else if (isSelected) UICamera.selectedObject = null;
        }
    }
}

public class UISlider : MonoBehaviour
{
    float mValue = 1f;

    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;

    public float value
    {
        get { return mValue; }
        // Only clamps and stores the value, whereas NGUI's slider also resizes its foreground and
        // runs onChange.
        set { mValue = Mathf.Clamp01(value); }
    }
}

public class UITextList : MonoBehaviour
{
    public void Add(string text)
    {
        // Appends to the first child label with no history limit, unlike NGUI's list, which caps
        // its paragraphs and scrolls.
        UILabel label = GetComponentInChildren<UILabel>(true);
        if (label == null) return;
        label.text = label.text.Length == 0 ? text : label.text + "\n" + text;
    }
}

public class TypewriterEffect : MonoBehaviour
{
    /// <summary>
    /// The rate is fixed here, whereas in NGUI charsPerSecond is a public field with this default.
    /// </summary>
    const float CharsPerSecond = 20f;

    UILabel mLabel;
    string mFullText = "";
    int mOffset;
    float mPending;
    bool mReset = true;
    bool mActive;

    void OnEnable()
    {
        mReset = true;
        mActive = true;
    }

    void Update()
    {
        if (!mActive) return;
        if (mReset)
        {
            mLabel = GetComponent<UILabel>();
            if (mLabel == null) return;
            mFullText = mLabel.text;
            mOffset = 0;
            mPending = 0f;
            mReset = false;
        }
        mPending += Time.deltaTime * CharsPerSecond;
        while (mPending >= 1f && mOffset < mFullText.Length)
        {
            mOffset++;
            mPending -= 1f;
        }
        mLabel.text = mFullText.Substring(0, mOffset);
        if (mOffset >= mFullText.Length) mActive = false;
    }

    public void ResetToBeginning()
    {
        Finish();
        mReset = true;
        mActive = true;
    }

    public void Finish()
    {
        if (!mActive) return;
        mActive = false;
        if (!mReset) mLabel.text = mFullText;
    }
}
