/*
 * Slides a UIWidget by tweening the relative values of its side anchors. Awake snaps the anchors
 * to mInitialPosition. TweenIn and TweenOut each start a coroutine that walks its TweenAnchorInfo
 * list, firing anchor tweens through TweenAnchorSide and pausing only on wait entries. The
 * mIsTweeningIn/Out flags let a request made during the opposite sequence be queued and started
 * when that sequence ends, and the After flags chain out after in, or in after out. TweenInDone
 * and TweenOutDone are invoked at the end of each sequence.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using FrimaEngine;



[Serializable]
public class TweenAnchorInfo
{
    /// <summary>
    /// None_UseWaitTime turns an entry into a pause of mWaitTime seconds; the other values pick
    /// which widget anchor is tweened.
    /// </summary>
    public enum AnchorSide
    {
        None_UseWaitTime,
        AnchorLeft,
        AnchorRight,
        AnchorBottom,
        AnchorTop
    }   

    public AnchorSide   mAnchorSide     = default(AnchorSide);
    public float        mRelativeValue  = default(float);
    /// <summary>
    /// A duration of zero or less sets the anchor instantly instead of tweening.
    /// </summary>
    public float        mDuration       = default(float);
    public EaseType     mEaseType       = EaseType.EaseInOutExpo;
    public float        mWaitTime          = default(float);

    public string       mComment            = string.Empty;
}

public class TweenAnchor : FrimaEngine.UnityBehaviour
{   
    public bool                             mTestInit                   = default(bool);
    public bool                             mTestTweenIn                = default(bool);
    public bool                             mTestTweenOut               = default(bool);
    public List<TweenAnchorInfo>            mInitialPosition            = new List<TweenAnchorInfo>();
    public List<TweenAnchorInfo>            mTweenInInfo                = new List<TweenAnchorInfo>();
    public List<TweenAnchorInfo>            mTweenOutInfo               = new List<TweenAnchorInfo>();
    public bool                             mTweenInOnStart             = default(bool);
    public bool                             mTweenOutAfterTweenIn       = default(bool);
    public bool                             mTweenInAfterTweenOut       = default(bool);
    /// <summary>
    /// Initialized to empty lambdas so Invoke can be called without a null check.
    /// </summary>
    public Action                           TweenInDone                 = ()=>{};
    public Action                           TweenOutDone                = ()=>{};



    protected UIWidget                      mUIWidget                   = default(UIWidget);
    private bool                            mIsTweeningIn               = default(bool);
    private bool                            mIsTweeningOut              = default(bool);
    /// <summary>
    /// Set when a request for the opposite direction arrives mid-sequence; consumed when the
    /// running coroutine finishes.
    /// </summary>
    private bool                            mQueueTweenIn               = default(bool);
    private bool                            mQueueTweenOut              = default(bool);



    //------------------------------------------------------------------------------------
    protected virtual void Awake()
    {
        // Without a widget, Awake stops here, and TweenIn and TweenOut later return immediately.
        mUIWidget = this.gameObject.GetComponent<UIWidget>();
        if (mUIWidget == null)
            return;

        InitValues();
    }

    //------------------------------------------------------------------------------------
    private void InitValues()
    {
        // Writes relative directly, without tweening, so the widget starts from its configured
        // layout.
        for (int i = 0; i < mInitialPosition.Count; i++)
        {
            GetAnchor(mInitialPosition[i].mAnchorSide).relative = mInitialPosition[i].mRelativeValue;
        }
    }

    //------------------------------------------------------------------------------------
    void Start()
    {
        if (mTweenInOnStart)
            TweenIn();
    }

    //------------------------------------------------------------------------------------
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
    
    //------------------------------------------------------------------------------------
    public virtual void TweenIn ()
    { 
        if (mUIWidget == null)
            return;

        // A TweenIn requested while tweening out is deferred: UpdateTweenOut checks mQueueTweenIn
        // when it ends and calls TweenIn then.
        if (mIsTweeningOut)
            this.mQueueTweenIn = true;
        else
            StartCoroutine(UpdateTweenIn());
    }

    
    //------------------------------------------------------------------------------------
    public virtual void TweenOut ()
    {
        if (mUIWidget == null)
            return;

        if (mIsTweeningIn)
            this.mQueueTweenOut = true;
        else          
             StartCoroutine(UpdateTweenOut());
    }

    
    IEnumerator UpdateTweenIn()
    {   
        mIsTweeningIn = true;

        // An anchor entry starts its tween and moves on without waiting, so consecutive anchor
        // entries run together; only wait entries and a final anchor entry delay the sequence. For
        // [Left 0.3s, Wait 0.2s, Right 0.5s], Left starts at 0, Right starts at 0.2 and
        // TweenInDone fires at 0.7.
        for (int i = 0; i < mTweenInInfo.Count; i++)
        {
            if (mTweenInInfo[i].mAnchorSide == TweenAnchorInfo.AnchorSide.None_UseWaitTime)
            {
                yield return new WaitForSeconds(mTweenInInfo[i].mWaitTime);
            }
            else
            {
                TweenAnchorSide(mTweenInInfo[i].mAnchorSide, mTweenInInfo[i].mRelativeValue, mTweenInInfo[i].mDuration, mTweenInInfo[i].mEaseType);

                // Only the last entry's duration is waited, so with [Left 1s, Right 0.2s]
                // TweenInDone fires at 0.2s while Left runs until 1s.
                if (i == mTweenInInfo.Count - 1)
                    yield return new WaitForSeconds(mTweenInInfo[i].mDuration);
            }
        }

        mIsTweeningIn = false;
        TweenInDone.Invoke();

        // TweenOut is virtual, so a subclass override runs here too.
        if (this.mTweenOutAfterTweenIn || mQueueTweenOut)
        {
            this.mQueueTweenOut = false;
            TweenOut();
        }
    }

    //------------------------------------------------------------------------------------
    IEnumerator UpdateTweenOut()
    {
        mIsTweeningOut = true;

        for (int i = 0; i < mTweenOutInfo.Count; i++)
        {
            if (mTweenOutInfo[i].mAnchorSide == TweenAnchorInfo.AnchorSide.None_UseWaitTime)
            {
                yield return new WaitForSeconds(mTweenOutInfo[i].mWaitTime);
            }
            else
            {
                TweenAnchorSide(mTweenOutInfo[i].mAnchorSide, mTweenOutInfo[i].mRelativeValue, mTweenOutInfo[i].mDuration, mTweenOutInfo[i].mEaseType);

                if (i == mTweenOutInfo.Count - 1)
                    yield return new WaitForSeconds(mTweenOutInfo[i].mDuration);
            }
        }

        mIsTweeningOut = false;
        this.TweenOutDone.Invoke();

        // Mirror of the in case: either the configured chain or a TweenIn queued during this
        // sequence starts the in sequence now.
        if (this.mTweenInAfterTweenOut || mQueueTweenIn)
        {
            this.mQueueTweenIn = false;
            TweenIn();
        }
    }

    //------------------------------------------------------------------------------------
    void OnDisable()
    {
        // Clearing every flag means the next TweenIn or TweenOut after re-enabling starts at once
        // rather than being queued.
        this.mIsTweeningIn = false;
        this.mIsTweeningOut = false;
        this.mQueueTweenIn = false;
        this.mQueueTweenOut = false;
    }

    //------------------------------------------------------------------------------------
    protected void TweenAnchorSide(TweenAnchorInfo.AnchorSide mAnchorSide, float aEndValue, float aDuration, EaseType aEaseType)
    {
        UIRect.AnchorPoint mAnchor = GetAnchor(mAnchorSide);
        if (aDuration <= 0)
        {
            mAnchor.relative = aEndValue;
            return;
        }

        TweenParms mParm = new TweenParms();
        // HOTween tweens the anchor's relative field by name, from its current value to aEndValue.
        mParm.Prop("relative", aEndValue);
        mParm.Ease(aEaseType);

        if (mAnchor != null)
        {
           HOTween.To(mAnchor, aDuration, mParm);
        }
    }

    //------------------------------------------------------------------------------------
    private UIRect.AnchorPoint GetAnchor(TweenAnchorInfo.AnchorSide aAnchorSide)
    {
        UIRect.AnchorPoint mAnchor;
        switch (aAnchorSide)
        {
            case TweenAnchorInfo.AnchorSide.AnchorLeft:     mAnchor = this.mUIWidget.leftAnchor; break;
            case TweenAnchorInfo.AnchorSide.AnchorRight:    mAnchor = this.mUIWidget.rightAnchor; break;
            case TweenAnchorInfo.AnchorSide.AnchorBottom:   mAnchor = this.mUIWidget.bottomAnchor; break;
            case TweenAnchorInfo.AnchorSide.AnchorTop:      mAnchor = this.mUIWidget.topAnchor; break;
            // None_UseWaitTime has no anchor and maps to null.
            default: mAnchor = null; break;
        }
        return mAnchor;
    }
}
