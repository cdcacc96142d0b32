/*
 * Plays a one-shot scale bounce on this transform. After delayForward it eases localScale from
 * from to to over durationForward. After delayReverse it eases back over durationReverse, then
 * snaps to from and raises onFinished. Begin starts it: it caches the transform and the forward
 * offset mAdd, which PlayReverse later replaces with the reverse offset. Coroutines handle the
 * delays, and Update drives both phases from the shared countTime, which runs 0 to 1 in each
 * phase.
 */
using UnityEngine;
using System.Collections;

using System;

public class GUIPingpongScale : MonoBehaviour 
{
    public float delayForward;
    public float delayReverse;
    public Vector3 from = new Vector3( 1.00f, 1.00f, 1.00f );
    public Vector3 to = new Vector3( 0.85f, 0.85f, 0.85f );
    public float durationForward = 0.10f;
    public float durationReverse = 0.15f;
    public AnimationCurve curveForward = new AnimationCurve( new Keyframe[] { new Keyframe( 0.00f, 0.00f ), new Keyframe( 1.00f, 1.00f ) } );
    public AnimationCurve curveReverse = new AnimationCurve( new Keyframe[] { new Keyframe( 0.00f, 0.00f ), new Keyframe( 1.00f, 1.00f ) } );

    private Transform mTrans;
    private bool isPlay;
    private bool isPlayForward;
    private bool isPlayReverse;
    private float countTime;
    private Vector3 mAdd;

    public Action onFinished;
    public Action onStartReversing;

    private void Update()
    {
        if ( isPlay == true )
        {
            if ( isPlayForward == true )
            {
                // countTime is normalised progress. With durationForward 0.1 and a 0.02 s frame it
                // rises by 0.2 each frame and reaches 1 after five frames.
                countTime += Time.deltaTime / durationForward;
                // Scale is from plus the offset times the curve value. The default linear curve at
                // 0.4, with from 1 and to 0.85, gives 1 + (-0.15 × 0.4) = 0.94.
                mTrans.localScale = new Vector3( from.x + mAdd.x * curveForward.Evaluate( countTime ), from.y + mAdd.y * curveForward.Evaluate( countTime ), from.z + mAdd.z * curveForward.Evaluate( countTime ) ); 
                if ( countTime >= 1.00f )
                {
                    // Both phase flags are false until Reversesed runs after its delay, so the
                    // scale holds at its last forward value in between.
                    PlayReverse();
                    isPlayForward = false;
                }
            }
            
            if ( isPlayReverse == true )
            {
                countTime += Time.deltaTime / durationReverse;
                // The reverse phase starts from to and uses the offset from minus to, as set by
                // PlayReverse.
                mTrans.localScale = new Vector3( to.x + mAdd.x * curveReverse.Evaluate( countTime ), to.y + mAdd.y * curveReverse.Evaluate( countTime ), to.z + mAdd.z * curveReverse.Evaluate( countTime ) ); 
                if ( countTime >= 1.00f )
                {
                    Stop();
                    isPlayReverse = false;
                }
            }
        } //if ( isPlay == true )
    }

    public void Begin()
    {
        if ( mTrans == null )
            mTrans = this.transform;

        mAdd = new Vector3( to.x - from.x, to.y - from.y, to.z - from.z );

        // WaitForSeconds counts the delay in scaled game time.
        StartCoroutine( Beginned( delayForward ) );
    }

    IEnumerator Beginned( float _delayTime )
    {
        yield return new WaitForSeconds( _delayTime );

        countTime = 0.00f;
        isPlay = true;
        isPlayForward = true;
    }

    private void PlayReverse()
    {
        mAdd = new Vector3( from.x - to.x, from.y - to.y, from.z - to.z );

        StartCoroutine( Reversesed( delayReverse ) );
    }

    private IEnumerator Reversesed( float _delayTime )
    {
        yield return new WaitForSeconds( _delayTime );

        // onStartReversing fires after the reverse delay, just as the reverse phase begins.
        if ( onStartReversing != null )
            onStartReversing.Invoke();

        countTime = 0.00f;
        isPlay = true;
        isPlayReverse = true;
    }

    public void Stop()
    {
        StartCoroutine( Stopped() );
    }

    IEnumerator Stopped()
    {
        // The reset waits for the end of the frame, so it comes after that frame's last Update
        // write; the scale then snaps back to from.
        yield return new WaitForEndOfFrame();

        mTrans.localScale = from;
        isPlay = false;
        isPlayForward = false;
        isPlayReverse = false;
        countTime = 0.00f;

        if ( onFinished != null )
            onFinished.Invoke();
    }
}
