/*
 * Adds a color track to the anchor tweening. Alongside each base TweenIn or TweenOut, a coroutine
 * walks a TweenColorInfo list and tweens the widget's color with HOTween. Awake applies
 * mInitialColor after the base setup.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Holoville.HOTween;



[Serializable]
public class TweenColorInfo
{
    public Color mEndColor = default(Color);        
    public float mDuration = default(float);        
    /// <summary>
    /// When true, the entry only pauses for mWaitTime; its color, duration and ease are ignored.
    /// </summary>
    public bool mUseWaitTime = default(bool);
    public EaseType mEaseType = EaseType.EaseInOutExpo;
    public float mWaitTime = default(float);


    public string mComment = string.Empty;

    
}

public class TweenAnchorAndAlpha : TweenAnchor
{

    public List<TweenColorInfo> mTweenColorInInfo = new List<TweenColorInfo>();
    public List<TweenColorInfo> mTweenColorOutInfo = new List<TweenColorInfo>();
    public Color mInitialColor = new Color();
    /// <summary>
    /// Kept so TweenOut can stop the color-in coroutine.
    /// </summary>
    private Coroutine mTweenInRoutine;

    //------------------------------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        SetColor( mInitialColor );
    }


    //------------------------------------------------------------------------------------
    public override void TweenIn()
    {
        // The base call may only queue its anchor sequence, but the color sequence below starts
        // immediately either way.
        base.TweenIn();
        // This resolves to this class's own UpdateTweenIn; the base class starts its private one
        // separately.
        mTweenInRoutine = StartCoroutine(UpdateTweenIn());
    }


    //------------------------------------------------------------------------------------
    public override void TweenOut()
    {
        base.TweenOut();
        // Stopping the coroutine halts the remaining color-in steps; color tweens it already
        // handed to HOTween keep running.
        if (mTweenInRoutine != null) StopCoroutine(mTweenInRoutine);
        StartCoroutine(UpdateTweenOut());
    }


    //------------------------------------------------------------------------------------
    IEnumerator UpdateTweenIn()
    {
        
        // Unlike the anchor sequence, there is no wait after the last step, so this coroutine ends
        // as soon as its final tween is started.
        for (int i = 0; i < mTweenColorInInfo.Count; i++)
        {
            if (mTweenColorInInfo[i].mUseWaitTime)
            {
                yield return new WaitForSeconds(mTweenColorInInfo[i].mWaitTime);
            }
            else
            {
                TweenColor(mTweenColorInInfo[i].mEndColor, mTweenColorInInfo[i].mDuration, mTweenColorInInfo[i].mEaseType);
            }
        }
    }

    //------------------------------------------------------------------------------------
    IEnumerator UpdateTweenOut()
    {      
        for (int i = 0; i < mTweenColorOutInfo.Count; i++)
        {
            if (mTweenColorOutInfo[i].mUseWaitTime)
            {
                yield return new WaitForSeconds(mTweenColorOutInfo[i].mWaitTime);
            }
            else
            {
                TweenColor(mTweenColorOutInfo[i].mEndColor, mTweenColorOutInfo[i].mDuration, mTweenColorOutInfo[i].mEaseType);
            }
        }
    }

    //------------------------------------------------------------------------------------
    protected void TweenColor(Color aEndValue, float aDuration, EaseType aEaseType)
    {
        // Zero or negative durations set the color at once.
        if (aDuration <= 0)
        {
            SetColor(aEndValue);
            return;
        }

        TweenParms mParm = new TweenParms();
        mParm.Prop("color", aEndValue);
        mParm.Ease(aEaseType);

        HOTween.To(this.mUIWidget, aDuration, mParm);
    }

    //------------------------------------------------------------------------------------
    private void SetColor(Color aColor)
    {
        this.mUIWidget.color = aColor;
    }
}
