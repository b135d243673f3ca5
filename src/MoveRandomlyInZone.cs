/*
 * Wanders the object around the position it had when activated: it picks a random point, moves
 * there in a straight line at m_Speed, then picks the next.
 */
using UnityEngine;

public class MoveRandomlyInZone : InterractiveObject
{
    public float m_Range = 0f;
    public float m_Speed;

    private float mTotalTime = 0f;
    private float mCurrentTime = 0f;

    private Vector3 mStartPosition = Vector3.zero;
    private Vector3 mDestination = Vector3.zero;
    private Vector3 mCurrentNodePosition = Vector3.zero;
    private Vector3 mLastNodePosition = Vector3.zero;

    public override void OnObjectActivated()
    {
        base.OnObjectActivated();

        mStartPosition = transform.position;
        SetLastNodePosition();
    }

    public override void OnObjectDeactivated()
    {
        base.OnObjectDeactivated();
    }

    public override void UpdateObject(float aDeltaTime)
    {
        base.UpdateObject(aDeltaTime);

        // The lerp factor mCurrentTime over mTotalTime reaches 1 on arrival.
        if (mCurrentTime <= mTotalTime)
        {
            mCurrentTime += Time.deltaTime;
            transform.position = Vector3.Lerp(mLastNodePosition, mCurrentNodePosition, mCurrentTime / mTotalTime );
        }
        else
        {
            SetLastNodePosition();
        }
    }

    private void SetLastNodePosition()
    {
        mCurrentTime = 0f;
        // Offsets span minus m_Range to plus m_Range on x and z, e.g. 5 gives -5 to 5, and y is
        // forced to 0.
        mCurrentNodePosition = new Vector3(mStartPosition.x + Random.Range(0f, 2f*m_Range) - m_Range, 0f, mStartPosition.z + Random.Range(0f, 2f*m_Range) - m_Range);
        mLastNodePosition = transform.position;
        // Travel time is distance over speed: 6 units at speed 3 take 2 seconds.
        mTotalTime = Vector3.Distance(mLastNodePosition,mCurrentNodePosition) / m_Speed;
    }
}
