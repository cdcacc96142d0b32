/*
 * Shows the player's stamina as a gauge piece rotated between 0 and -180 degrees, plus a text
 * count, status lights and countdown digits. Start caches the player and the first target angle.
 * Begin subscribes to stamina changes and plays the first rotation after 0.1 seconds. Each change
 * recomputes the target and restarts the rotation tween from the last stored angle. OnPlayFinished
 * stores the reached angle and refreshes the label, lights and digits.
 */
using UnityEngine;
using System.Collections;

public class GUIStamGuage : MonoBehaviour
{
    /// <summary>
    /// Stored in lastDegree in place of the exact ends, so the next tween starts just inside the 0
    /// to -180 range.
    /// </summary>
    private const float MIN_DEGREE = -0.001f;
    private const float MAX_DEGREE = -179.99f;
    /// <summary>
    /// Stamina percent times this gives the target angle, e.g. 0.5 becomes -90 and full stamina
    /// -180.
    /// </summary>
    const float FIX_INCREASE = -180f;

    public TweenRotation cropRotate; //ชิ้นส่วนค่าพลัง บนมาตรวัดคริสตัล
    public InnerRotate rotateValue;
    

    private float lastDegree; //เก็บค่าเก็จ ก่อนเติม


    private float targetDegree; //เก็บค่าเก็จ หลังจากเติม
    public float rangeSwingR = 5f;
    public float rangeSwingL = 5f;
    public float distanceSwingTime = 8f;

    public UILabel staminaLabel;
    public UISprite redLightSprite; //ไฟสถานะ เมื่อ Stamina เหนื่อย
    public UISprite greenLightSprite; //ไฟสถานะ เมื่อ Stamina เต็ม
    public GUIDigitTimeAnimation[] digitsDisplay; //ตัวเลขที่จะแสดง เมื่อพลัง ไมเต็ม

    bool isDigitPlaying; //เล่น digit time แล้วหรือยัง


    //flag ของการเข้มเดิน
    private bool isInitailized; //การเริ่มเก็จ 
    private bool isPinSwing; //effect เข็มสวิง เมื่อพลังจะหมด

    private bool isPlayAnimated; //เหตุการณ์เพิ่มพลัง เริ่มเล่น

    float totalDegree;

    private float distanceRotateTime; //ระยะเวลา + - ของการหมุน
    float degreePin;
    
    Player player;

    /// <summary>
    /// Begin and OnStaminaChanged use player, so Start must have run before Begin is called.
    /// </summary>
    private void Start()
    {
        player = Player.Instance;
        transform.rotation = Quaternion.Euler(Vector3.zero);
        lastDegree = MIN_DEGREE;
        targetDegree = player.StaminaPercent * FIX_INCREASE;
        staminaLabel.text = "00 / 00"; //start auto update when recieved stamina
        
    }

    public void Begin()
    {
        isInitailized = true;
        // Paired with the unsubscribe in OnDestroy, so the player stops calling this gauge once it
        // is destroyed.
        player.onStaminaChangedListeners += this.OnStaminaChanged; //can increase by battle or shop
        StartCoroutine(WaitForStartDelaying(0.1f));
    }

    private void OnStaminaChanged(Player obj)
    {
        // A disabled gauge ignores changes; the target is recomputed from the player, not from the
        // event argument.
        if (!enabled)
        {
            return;
        }

        targetDegree = player.StaminaPercent * FIX_INCREASE;
        
        PlayOnTween();
    }

    private void CheckForPinAlert(float _degreePos)
    {

    }

    private void PinSwing(float degree)
    {

    }

    IEnumerator WaitForStartDelaying(float _time)
    {
        yield return new WaitForSeconds(_time);

        PlayOnTween();
    }

    private void PlayOnTween()
    {
        // The tween always starts from lastDegree, which only OnPlayFinished updates, so a change
        // arriving mid-tween starts again from the last finished angle, not from the current one.
        cropRotate.enabled = true;
        cropRotate.duration = rotateValue.duration;
        cropRotate.delay = rotateValue.delay;
        cropRotate.animationCurve = rotateValue.curve;
        cropRotate.from = new Vector3(cropRotate.transform.rotation.x, cropRotate.transform.rotation.y, lastDegree);
        cropRotate.to = new Vector3(cropRotate.transform.rotation.x, cropRotate.transform.rotation.y, targetDegree);
        cropRotate.ResetToBeginning();
    }

    /// <summary>
    /// Meant to run when a rotation tween ends: it stores the reached angle and refreshes the
    /// label, lights and countdown digits.
    /// </summary>
    public void OnPlayFinished()
    {
        // A target of exactly 0 is stored as MIN_DEGREE and anything at or past -180 as
        // MAX_DEGREE, e.g. a target of -200 stores -179.99.
        if (Mathf.Abs(targetDegree) <= 0)
        {
            lastDegree = MIN_DEGREE;
        }
        else if (Mathf.Abs(targetDegree) >= Mathf.Abs(FIX_INCREASE))
        {
           lastDegree = MAX_DEGREE;
        }
        else
        {
            lastDegree = targetDegree;
        }

        // Uses group separators, e.g. 1234 of 2000 shows as 1,234 / 2,000 in a culture that groups
        // with commas.
        staminaLabel.text = player.Stamina.ToString("#,0") + " / " + player.MaxStamina.ToString ("#,0");

        // Red at or below 7 percent, e.g. 7 of 100; green only when full; otherwise both lights
        // are off.
        if (player.StaminaPercent <= 0.07f)
        {
            greenLightSprite.gameObject.SetActive(false);
            redLightSprite.gameObject.SetActive(true);
        }
        else if (player.IsStaminaFull)
        {
            greenLightSprite.gameObject.SetActive(true);
            redLightSprite.gameObject.SetActive(false);
        }
        else
        {
            greenLightSprite.gameObject.SetActive(false);
            redLightSprite.gameObject.SetActive(false);
        }


        // The flag starts the digits once per stretch of non-full stamina; reaching full resets it
        // so the next drop starts them again.
        if (!player.IsStaminaFull)
        {
            if (!isDigitPlaying)
            {
                PlayDigitTime();
                isDigitPlaying = true;
            }
            
        }
        else
        {
            isDigitPlaying = false;
        }
    }

    void PlayDigitTime()
    {
        if (digitsDisplay == null)
        {
            Debug.LogWarning("digit time don't assign! ");
            return;
        }
        foreach(GUIDigitTimeAnimation digit in digitsDisplay)
        {
            digit.Begin();
        }
    }

    private void OnDestroy()
    {
        player.onStaminaChangedListeners -= this.OnStaminaChanged;
    }

    #region [ Field + Property]

    public bool IsInitailized
    {
        get { return isInitailized; }
    }

    #endregion

    #region [ Inner Class ]

    [System.Serializable]
    public class InnerRotate
    {
        public float duration;
        public float delay;
        public AnimationCurve curve;
    }
    #endregion
}
