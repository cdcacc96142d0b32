/*
 * Drives one needle of a three-needle gauge from Update, with guageIs choosing the needle kind.
 * Top spins without limit. Middle sweeps back and forth between two angles, then spins without
 * limit in final mode. Bottom sweeps inside one zone; on FinalPlay it first eases into the red
 * zone and then sweeps there. NormalPlay must come first, because it caches the transform Update
 * rotates and discards the value sets of the other two kinds. FinalPlay only swaps speeds or
 * zones, and a later NormalPlay restores normal motion.
 */
using System;
using UnityEngine;

public class GUIGuageLuckySlot : MonoBehaviour
{
    public GuageIs guageIs;

    public InnerTopValue topValue;
    public InnerMiddleValue midValue;
    public InnerBottomValue botValue;

    /// <summary>
    /// Turns a speed into degrees per second for the continuous spins. Top's normalValue 8 gives 64
    /// degrees per second, and finalSpeed 25 gives 200.
    /// </summary>
    private const float Speed_Of_Delta = 8f;

    private Transform myTrans;
    private bool isPlaying = false;
    private bool isPlayReverse = false;

    [Serializable]
    public class InnerTopValue
    {
        public float targetSpeed = 0f;
        public float normalValue = 8f;
        public float finalSpeed = 25f;
    }
    [Serializable]
    public class InnerMiddleValue
    {
        public float targetSpeed = 0f;
        public float yellowZoneStart = 83f;
        public float yellowZoneEnd = -54f;
        public float normalSpeed = 0.8f;
        public bool isFinalMode = false;
        public float finalSpeed = 3f;
        public float timeCount = 0f;
    }
    [Serializable]
    public class InnerBottomValue
    {
        public float targetStart = 0f;
        public float targetEnd = 0f;
        public float normalZoneStart = 83f;
        public float normalZoneEnd = -54f;
        public float redZoneStart = 83f;
        public float redZoneEnd = -54f;
        public float normalSpeed = 2f;
        public float finalSpeed = 5f;
        public float targetSpeed = 0f;
        public float timeCount = 0f;
        public bool isChangeState = false;
    }
    public enum GuageIs
    {
        Top,
        Middle,
        Bottom
    }
    void Update()
    {
        if (guageIs == GuageIs.Top && isPlaying)
        {
            // The negative z component makes the spin run in the negative z direction.
            myTrans.Rotate(new Vector3(0, 0, -topValue.targetSpeed) * Speed_Of_Delta * Time.deltaTime);
        }

        if (guageIs == GuageIs.Middle && isPlaying)
        {
            if (!midValue.isFinalMode)
            {
                float tmpStart = midValue.yellowZoneStart;
                float tmpEnd = midValue.yellowZoneEnd;

                // Each pass lasts 1/targetSpeed seconds, so normalSpeed 0.8 takes 1.25 seconds
                // from 83 to -54 degrees. Quaternion.Lerp clamps t to 0..1 and takes the shorter
                // arc, here 137 degrees through zero.
                midValue.timeCount += Time.deltaTime * midValue.targetSpeed;
                Quaternion _returnValue = Quaternion.Lerp(Quaternion.Euler(new Vector3(0, 0, tmpStart)),
                                                          Quaternion.Euler(new Vector3(0, 0, tmpEnd)),
                                                          midValue.timeCount);
                myTrans.localRotation = _returnValue;

                // At the end of a pass the two stored angles swap and the counter restarts, so the
                // next pass runs backwards. The swap writes to the serialized fields themselves.
                if (midValue.timeCount >= 1f)
                {
                    midValue.yellowZoneStart = tmpEnd;
                    midValue.yellowZoneEnd = tmpStart;

                    midValue.timeCount = 0f;
                }
            }
            else
            {
                // In final mode the needle spins without limit; finalSpeed 3 gives 24 degrees per
                // second.
                myTrans.Rotate(new Vector3(0, 0, -midValue.targetSpeed) * Speed_Of_Delta * Time.deltaTime);
            }
        }

        if (guageIs == GuageIs.Bottom)
        {
            // This branch ignores isPlaying and is entered only after FinalPlay. It eases from
            // normalZoneEnd to redZoneStart over 2/normalSpeed seconds, one second at the default
            // 2. It then hands over to the sweep below with isPlaying back on.
            if (botValue.isChangeState)
            {
                botValue.timeCount += Time.deltaTime * (botValue.normalSpeed / 2);
                Quaternion returnOnReset = Quaternion.Lerp(Quaternion.Euler(new Vector3(0, 0, botValue.normalZoneEnd)),
                                                           Quaternion.Euler(new Vector3(0, 0, botValue.redZoneStart)),
                                                           botValue.timeCount);
                myTrans.localRotation = returnOnReset;

                if (botValue.timeCount >= 1)
                {
                    botValue.isChangeState = false;
                    botValue.timeCount = 0f;
                    isPlaying = true;
                }
            }
            else
            {
                if (isPlaying)
                {
                    // Same ping-pong as Middle, between whichever zone NormalPlay or FinalPlay
                    // last loaded into targetStart and targetEnd.
                    float tmpStart = botValue.targetStart;
                    float tmpEnd = botValue.targetEnd;

                    botValue.timeCount += Time.deltaTime * botValue.targetSpeed;
                    Quaternion _returnValue = Quaternion.Lerp(Quaternion.Euler(new Vector3(0, 0, tmpStart)),
                                                              Quaternion.Euler(new Vector3(0, 0, tmpEnd)),
                                                              botValue.timeCount);
                    myTrans.localRotation = _returnValue;

                    if (botValue.timeCount >= 1f)
                    {
                        botValue.targetStart = tmpEnd;
                        botValue.targetEnd = tmpStart;

                        botValue.timeCount = 0f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caches the transform and nulls the two value sets this needle kind doesn't use, so guageIs
    /// must not change afterwards. The sweep counters are not reset, so a Middle or Bottom needle
    /// resumes part-way through its current pass.
    /// </summary>
    public void NormalPlay()
    {
        myTrans = transform;

        if (guageIs == GuageIs.Top)
        {
            topValue.targetSpeed = topValue.normalValue;
            midValue = null;
            botValue = null;
        }

        if (guageIs == GuageIs.Middle)
        {
            midValue.isFinalMode = false;
            midValue.targetSpeed = midValue.normalSpeed;
            topValue = null;
            botValue = null;
        }

        if (guageIs == GuageIs.Bottom)
        {
            botValue.targetStart = botValue.normalZoneStart;
            botValue.targetEnd = botValue.normalZoneEnd;
            botValue.targetSpeed = botValue.normalSpeed;
            topValue = null;
            midValue = null;
        }

        isPlaying = true;
    }
    /// <summary>
    /// Needs a prior NormalPlay, which set myTrans. For Bottom, the sweep is paused and Update's
    /// transition takes over; the red zone and final speed loaded here apply once that transition
    /// ends.
    /// </summary>
    public void FinalPlay()
    {
        if (guageIs == GuageIs.Top)
        {
            topValue.targetSpeed = topValue.finalSpeed;
        }

        if (guageIs == GuageIs.Middle)
        {
            midValue.isFinalMode = true;
            midValue.targetSpeed = midValue.finalSpeed;
        }

        if (guageIs == GuageIs.Bottom)
        {
            isPlaying = false;

            // Zeroing the counter makes the transition start exactly at normalZoneEnd, wherever
            // the sweep stood.
            botValue.timeCount = 0f;
            botValue.isChangeState = true;
            botValue.targetStart = botValue.redZoneStart;
            botValue.targetEnd = botValue.redZoneEnd;
            botValue.targetSpeed = botValue.finalSpeed;
        }
    }
}
