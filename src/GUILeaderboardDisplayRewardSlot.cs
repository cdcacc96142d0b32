/*
 * Shows a leaderboard reward as a picture that cycles through up to three item sprites. A
 * SetValueOnRewardSlot overload stores the reward and its class, then LoadProfileRewardImages asks
 * SpriteProviderFactory for a provider and fills the album in its callback. With two or more
 * sprites, PlayProfileAlbum arms Update, which fades the picture each cycle and swaps to the next
 * album sprite part way through. PlayGlassScaleOnTween separately replays the glass scale tween
 * with the settings held in glassScaleVal.
 */
using System;

using UnityEngine;

public class GUILeaderboardDisplayRewardSlot : MonoBehaviour
{
    private const int MAX_ITEM = 3;

    public TweenScale glassScaler;
    public GUIPingpongScaleValue glassScaleVal;

    protected GUILeaderboardMsgRewardPanel.RewardClass mClass;

    public UISprite slotSprite;
    public UI2DSprite profileItem2dSprite;
    public int profileWidth = 75;
    public int profileHeight = 75;
    public float delay;
    private float average;
    [Range(0, 1)]
    public float changeImageAt = 1f;
    public float duration = 1f;
    public AnimationCurve curve = new AnimationCurve(new Keyframe[] 
    {
        new Keyframe(0,0),
        new Keyframe(1,1)
    });
    [Range(0.02f, 1)]
    public float from = 0.02f;
    [Range(0.02f, 1)]
    public float to = 1f;

    private bool isPlayProfile;
    private float profileCountTime;
    private Sprite[] album;
    private int profileCount;
    private bool isImageChanged;

    private Sprite cachedDefaultImage;

    private GlobalReward mGlobalReward;
    private RankReward mRankReward;

    private RewardSpriteProvider mSpriteProvider;


    /// <summary>
    /// Each cycle lasts duration seconds because the timer grows by deltaTime/duration. Alpha is
    /// from plus (to - from) times the curve value: with the default linear curve, from 0.02 and to
    /// 1, halfway through a cycle gives 0.02 + 0.98 * 0.5 = 0.51.
    /// </summary>
    private void Update()
    {
        if (isPlayProfile && album != null)
        {
            profileCountTime += Time.deltaTime / duration;
            float alpha = from + average * curve.Evaluate(profileCountTime);

            profileItem2dSprite.alpha = alpha;
            // The sprite is swapped once per cycle, when the timer first reaches changeImageAt,
            // and the index wraps, so three sprites run 0, 1, 2, 0. The first album sprite appears
            // only when the first cycle reaches this point.
            if (!isImageChanged && profileCountTime >= changeImageAt)
            {
                profileItem2dSprite.sprite2D = album[profileCount];
                isImageChanged = true;
                if (++profileCount >= album.Length)
                    profileCount = 0;
            }

            if (profileCountTime >= 1f)
            {
                isImageChanged = false;
                profileCountTime = 0f;
            }
        }
    }

    /// <summary>
    /// Playback is stopped and the picture hidden before the new images load; the load callback
    /// shows it again at full alpha.
    /// </summary>
    public virtual void SetValueOnRewardSlot(GlobalReward _reward, Texture2D _image)
    {
		StopProfileAlbum ();
		profileItem2dSprite.alpha = 0f;
		mGlobalReward = _reward;
        mClass = GUILeaderboardMsgRewardPanel.RewardClass.Special;
        profileItem2dSprite.SetDimensions(profileWidth, profileHeight);

        LoadProfileRewardImages();
    }

    public virtual void SetValueOnRewardSlot(RankReward _reward, Texture2D _image, GUILeaderboardMsgRewardPanel.RewardClass _class)
    {
        StopProfileAlbum();

        profileItem2dSprite.alpha = 0f;
        mRankReward = _reward;
        mClass = _class;
        profileItem2dSprite.SetDimensions(profileWidth, profileHeight);

        LoadProfileRewardImages();
    }


    public void LoadProfileRewardImages()
    {
        // The global reward is used whenever one is stored; otherwise the rank reward's list is
        // used.
        var itemList = mGlobalReward != null ? mGlobalReward.rewards : mRankReward.rewards;

        // At most MAX_ITEM items are shown: a list of five rewards gives an album of three holding
        // the first three items.
        int itemCount = Mathf.Clamp(itemList.Count, 0, MAX_ITEM);

        album = new Sprite[itemCount];

        SpriteProviderFactory.Instance.GetSpriteProvider(itemList, delegate(RewardSpriteProvider _images)
        {
            for (int i = 0; i < album.Length; i++)
            {
                Sprite sprite = _images.GetSprite(itemList[i]);

                // Items the provider has no sprite for fall back to a default sprite, loaded from
                // Resources once and reused.
                if(sprite == null) { 
                    if(cachedDefaultImage == null) {
                        cachedDefaultImage = Resources.Load<Sprite>("GUI/Reward/default_item_reward");
                    }
                    sprite = cachedDefaultImage;
                }

                album[i] = sprite;
            }

            mSpriteProvider = _images;

            profileItem2dSprite.alpha = 1f;
            if (album.Length > 1)
            {           
                PlayProfileAlbum();
            }
            else { 
                // With a single reward the picture is set straight away with no animation; an
                // empty album clears the picture.
                profileItem2dSprite.sprite2D = album.Length > 0 ? album[0] : null;
            }
        });
    }

    public void PlayProfileAlbum()
    {
        if (album != null)
        {
            profileCount = 0;
            profileCountTime = 0f;
            // average is the alpha range that Update multiplies the curve value by, so it must be
            // set before playback starts.
            average = to - from;
            isPlayProfile = true;
            // Playback is already flagged on above, so Update starts at once; PF_Play sets the
            // same flag again after delay seconds.
            Invoke("PF_Play", delay);
        }
    }

    void PF_Play()
    {
        isPlayProfile = true;
    }

    public void StopProfileAlbum()
    {
        isPlayProfile = false;
    }

    public void PlayGlassScaleOnTween(Action _callback = null)
    {
        // Earlier finish handlers are cleared so a callback from a previous call does not fire
        // with this one.
        if (glassScaler.onFinished.Count > 0) {
            glassScaler.onFinished.Clear();
        }
        
        EventDelegate.Callback eventDelegate = new EventDelegate.Callback(
        delegate
        {
            if (_callback != null)
                _callback();
        });

        if(glassScaler.style != UITweener.Style.Once) {
            glassScaler.style = UITweener.Style.Once;
        }

        glassScaler.duration = this.glassScaleVal.duration;
        glassScaler.delay = this.glassScaleVal.delay;
        glassScaler.animationCurve = this.glassScaleVal.curve;
        glassScaler.from = this.glassScaleVal.from;
        glassScaler.to = this.glassScaleVal.to;

        glassScaler.enabled = true;
        // The tween restarts from its from value on each call, and the callback runs when it
        // finishes.
        glassScaler.ResetToBeginning();
        glassScaler.SetOnFinished(eventDelegate);
    }

    public Sprite Image
    {
        get {
            return profileItem2dSprite.sprite2D;

        }
    }

    public GUILeaderboardMsgRewardPanel.RewardClass RewardClass
    {
        get { return mClass; }
    }
    public GlobalReward ItemGlobalReward
    {
        get { return mGlobalReward; }
    }
    public RankReward ItemRankReward
    {
        get { return mRankReward; }
    }

    public RewardSpriteProvider SpriteProvider
    {
        get { return mSpriteProvider; }
    }

}
