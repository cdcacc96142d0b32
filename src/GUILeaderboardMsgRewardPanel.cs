/*
 * Shows a reward popup for either a global (special) reward or a ranked reward tier. FadeIn stores
 * the reward and sprite provider and fills the item slots, using a default sprite when none is
 * found. It then sets the cup sprites, title, colour and description for the class, and picks the
 * textbox and content position from the reward count. After a short delay it scales and fades the
 * popup in. Once the intro ends, a frame later, the blur button is wired to FadeOut and clicks are
 * enabled. Closing plays the reverse tweens, clears the stored data, hides the object and raises
 * onCloseFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUILeaderboardMsgRewardPanel : MonoBehaviour
{
    #region Enums
    /// <summary>
    /// Special is used with a GlobalReward. Gold, Silver and Copper are used with a RankReward,
    /// whose rank bounds fill the description.
    /// </summary>
    public enum RewardClass
    {
        Special             = 0,
        Gold                = 1,
        Silver              = 2,
        Copper              = 3
    }
    #endregion

    #region Inspectors
    //////////////////////////////////////////////////////////////////
    ///                        Inspectors
    //////////////////////////////////////////////////////////////////
    public GUILeaderboardMsgRewardItemSlot[] itemSlots = new GUILeaderboardMsgRewardItemSlot[3];

    /// <summary>
    /// Chooses the cup sprite, title, colour and description in SetValueOnRewardClass.
    /// </summary>
    private RewardClass mRewardClass;

    public TweenScale mainScaler;
    public TweenAlpha mainAlpher;
    public GUIScaleValue mainScaleVal;
    public GUIAlphaValue mainAlphaVal; 

    public Transform[]      textboxs;
    public Vector3[]        contentPositions;
    public Transform        contentPanels;

    public UISprite[]       cupSprites;
    public UILabel          titleNameLabel;
    public UILabel          descriptionLabel;
    public GUIOnButtonItemSelected btnBlur;

    #region InnerClass
    [System.Serializable]
    public class InnerRankColor
    {
        /// <summary>
        /// The RGB channels are divided by 255 to fit Unity's 0 to 1 Color range, for example
        /// 253/255 ≈ 0.992. The class is serializable, so values set in the inspector replace these
        /// defaults.
        /// </summary>
        public Color specialColor   = new Color(253f/255f, 170f/255f, 22f/255f, 255f);
        public Color goldColor      = new Color(206f/255f, 158f/255f, 45f/255f, 255f);
        public Color silverColor    = new Color(208f/255f, 208f/255f, 208f/255f, 255f);
        public Color copperColor    = new Color(210f/255f, 139f/255f, 74f/255f, 255f);
    }
    public InnerRankColor rankColor;
    #endregion
    #endregion

    #region Non-Inspectors
    //////////////////////////////////////////////////////////////////
    ///                        Non-Inspectors
    //////////////////////////////////////////////////////////////////
    private GlobalReward mGlobalReward;
    /// <summary>
    /// Read only when mGlobalReward is null. SetValueOnStart checks the global reward first.
    /// </summary>
    private RankReward mRanksReward;
    private RewardSpriteProvider mProvider;
    #endregion

    #region Listeners
    //////////////////////////////////////////////////////////////////
    ///                        Listeners
    //////////////////////////////////////////////////////////////////
    public System.Action onStartFinished;
    /// <summary>
    /// Raised after the popup has been hidden and its data cleared.
    /// </summary>
    public System.Action onCloseFinished;
    #endregion

    //////////////////////////////////////////////////////////////////
    //
    //                          
    //                        Function
    //
    //
    //////////////////////////////////////////////////////////////////

    private string FadeIn(string _msg)
    {
        // Only starts the fade-in tweens. The string is returned unchanged and has no other
        // effect.
        PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// Because SetValueOnStart prefers mGlobalReward whenever it is non-null, ResetToBegin clearing
    /// it on close is what lets a later rank reward show.
    /// </summary>
    public void FadeIn(GlobalReward _reward, RewardSpriteProvider _provider)
    {
        mRewardClass = RewardClass.Special;
        mGlobalReward = _reward;
        
        mProvider = _provider;
        
        SetValueOnStart();
    }

    /// <summary>
    /// Any class outside the enum makes SetValueOnRewardClass throw partway through setup.
    /// </summary>
    public void FadeIn(RankReward _rewards, RewardClass _class, RewardSpriteProvider _provider)
    {
        mRewardClass = _class;
        mRanksReward = _rewards;

        mProvider = _provider;

        SetValueOnStart();
    }

    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
    }

    public void AllowClick(bool _isAllow)
    {
        // Unity's overloaded equality is true for a destroyed component, so a late call on a
        // destroyed popup returns quietly.
        if(this == null)
        {
            return;
        }

        if(btnBlur != null)
        {
            btnBlur.AllowClick(_isAllow);
        }
    }

    /// <summary>
    /// Loaded from Resources the first time a reward has no sprite, then reused for every later
    /// slot and opening.
    /// </summary>
    private Sprite cachedDefaultImage;
    private void SetValueOnStart()
    {
        // Slots past the reward count are hidden, and rewards past the slot count are not shown.
        var rewards = mGlobalReward != null ? mGlobalReward.rewards : mRanksReward.rewards;
        for(int i = 0; i < itemSlots.Length; i++)
        {
            if(i < rewards.Count)
            {
                // Falls back to the default image both when no provider was given and when the
                // provider has no sprite for the reward.
                Sprite picture = mProvider != null ? mProvider.GetSprite(rewards[i]) : null;
                if(picture == null)
                {
                    if(cachedDefaultImage == null)
                        cachedDefaultImage = Resources.Load<Sprite>("GUI/Reward/default_item_reward");
                
                    picture = cachedDefaultImage;
                }
                
                itemSlots[i].SetValueOnMsgRewardItemSlot(mRewardClass, rewards[i], picture);
                itemSlots[i].gameObject.SetActive(true);
            }
            else
            {
                itemSlots[i].gameObject.SetActive(false);
            }
        }

        // Alpha zero here and scale zero below keep the popup invisible during the wait before the
        // tweens start.
        mainAlpher.GetComponent<UIRect>().alpha = 0.0f;
        
        SetValueOnRewardClass(mRewardClass);
        // The count picks the layout. For example, 2 rewards turn on only textboxs[1] and move the
        // content to contentPositions[1]. With zero rewards, contentPositions[-1] throws
        // IndexOutOfRangeException.
        SetTextboxPosition( mGlobalReward != null ? mGlobalReward.rewards.Count : mRanksReward.rewards.Count );
        SetContentPosition( mGlobalReward != null ? mGlobalReward.rewards.Count : mRanksReward.rewards.Count );
        
        mainScaler.transform.localScale = Vector3.zero;
        transform.gameObject.SetActive(true);
        
        // Waits 0.135 s after activation before starting the intro tweens.
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit..07/07/58");
    }
    
    /// <summary>
    /// Asks the factory for a sprite provider covering the list. The callback, which may arrive
    /// later, sets the image of each slot whose index is below the reward count.
    /// </summary>
    private void EnsureImageLife(List<IReward> _rewards)
    {
        SpriteProviderFactory.Instance.GetSpriteProvider(_rewards, delegate(RewardSpriteProvider images) { // can be async...
            
            for(int i = 0; i < itemSlots.Length; i++)
            {
                if (i < _rewards.Count)
                {
                    itemSlots[i].Image = images.GetSprite(_rewards[i]);    
                }
            }
        });
    }

    /// <summary>
    /// Exactly one textbox, index _size - 1, stays active. A size of zero or above textboxs.Length
    /// hides them all.
    /// </summary>
    private void SetTextboxPosition(int _size)
    {
        for(int i = 0; i < textboxs.Length; i++)
        {
            if(i == (_size - 1))
            {
                textboxs[i].gameObject.SetActive(true);
            }
            else
            {
                textboxs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Needs _size between 1 and contentPositions.Length, or the array access throws.
    /// </summary>
    private void SetContentPosition(int _size)
    {
        contentPanels.localPosition = contentPositions[_size - 1];
    }

    /// <summary>
    /// Special reuses the gold cup sprite. Titles are padded with one space on each side.
    /// </summary>
    private void SetValueOnRewardClass(RewardClass _class)
    {
        GUISpriteNameResident spriteName = GUISpriteNameResident.Instance;
        switch(_class)
        {
            case RewardClass.Special:
                SetCupsRank(spriteName.Leaderboard_Gold_Aura_Cup);
                titleNameLabel.text     = " " + Localization.Get(LocalizeRuntimeMenu.Instance.special_reward_title) + " ";
                descriptionLabel.text   = Localization.Get(LocalizeRuntimeMenu.Instance.special_reward_desc);
                titleNameLabel.color    = rankColor.specialColor;
            break;

            case RewardClass.Gold:
                SetCupsRank(spriteName.Leaderboard_Gold_Aura_Cup);
                titleNameLabel.text     = " " + Localization.Get(LocalizeRuntimeMenu.Instance.gold_reward_title) + " ";
                // The localized text must contain {upper} and {lower}. With UpperRank 1 and
                // LowerRank 1500, "#,0" gives "1" and "1,500".
                descriptionLabel.text   = Localization.Get(LocalizeRuntimeMenu.Instance.rank_reward_desc).Replace("{upper}", mRanksReward.UpperRank.ToString("#,0")).Replace("{lower}", mRanksReward.LowerRank.ToString("#,0"));
                titleNameLabel.color    = rankColor.goldColor;
                break;

            case RewardClass.Silver:
                SetCupsRank(spriteName.Leaderboard_Silver_Aura_Cup);
                titleNameLabel.text     = " " + Localization.Get(LocalizeRuntimeMenu.Instance.silver_reward_title) + " ";
                descriptionLabel.text   = Localization.Get(LocalizeRuntimeMenu.Instance.rank_reward_desc).Replace("{upper}", mRanksReward.UpperRank.ToString("#,0")).Replace("{lower}", mRanksReward.LowerRank.ToString("#,0"));
                titleNameLabel.color    = rankColor.silverColor;
                break;
            case RewardClass.Copper:
                SetCupsRank(spriteName.Leaderboard_Copper_Aura_Cup);
                titleNameLabel.text     = " " + Localization.Get(LocalizeRuntimeMenu.Instance.copper_reward_title) + " ";
                descriptionLabel.text   = Localization.Get(LocalizeRuntimeMenu.Instance.rank_reward_desc).Replace("{upper}", mRanksReward.UpperRank.ToString("#,0")).Replace("{lower}", mRanksReward.LowerRank.ToString("#,0"));
                titleNameLabel.color    = rankColor.copperColor;
                break;
                
            default:
                // Throwing here skips the textbox, position, scale and activation steps, so the
                // popup stays hidden.
                throw new System.ArgumentOutOfRangeException();
        }
    }

    private void SetCupsRank(string _spriteName)
    {
        foreach(UISprite cup in cupSprites)
        {
            cup.spriteName = _spriteName;
        }
    }

    /// <summary>
    /// Scale and alpha start together, but only the scale tween's end runs OnStartFinished or
    /// OnCloseFinished.
    /// </summary>
    private void PlayOnTween(bool _isFadeIn)
    {
        if(_isFadeIn)
        {
            PlayMainScaleOnTween(true, OnStartFinished);
        }
        else
        {
            PlayMainScaleOnTween(false, OnCloseFinished);
        }

        PlayBlurAlphaOnTween(_isFadeIn);
    }

    /// <summary>
    /// Clearing old callbacks stops the fade-in's OnStartFinished from firing again when the
    /// fade-out ends.
    /// </summary>
    private void PlayMainScaleOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if(mainScaler.onFinished.Count > 0)
        {
            mainScaler.onFinished.Clear();
        }

        EventDelegate.Callback degFinish = new EventDelegate.Callback(()=> 
        {
            if(_callback != null)
            {
                _callback.Invoke();
            }
        });

        // Fade-in goes from the start scale to full size, and fade-out from full size to the end
        // scale.
        if(_isFadeIn)
        {
            mainScaler.enabled          = true;
            mainScaler.duration         = mainScaleVal.durationIn;
            mainScaler.animationCurve   = mainScaleVal.curveIn;
            mainScaler.delay            = mainScaleVal.delayIn;
            mainScaler.from             = mainScaleVal.start;
            mainScaler.to               = Vector3.one;
            mainScaler.ResetToBeginning();
        }
        else
        {
            mainScaler.enabled          = true;
            mainScaler.duration         = mainScaleVal.durationOut;
            mainScaler.animationCurve   = mainScaleVal.curveOut;
            mainScaler.delay            = mainScaleVal.delayOut;
            mainScaler.from             = Vector3.one;
            mainScaler.to               = mainScaleVal.end;
            mainScaler.ResetToBeginning();
        }

        mainScaler.AddOnFinished(degFinish);
    }

    /// <summary>
    /// Adds no finished callback. When the scale tween ends, OnCloseFinished deactivates the
    /// object, which cuts off any alpha fade still running.
    /// </summary>
    private void PlayBlurAlphaOnTween(bool _isFadeIn)
    {
        if(_isFadeIn)
        {
            mainAlpher.duration          = mainAlphaVal.durationIn;
            mainAlpher.animationCurve    = mainAlphaVal.curveIn;
            mainAlpher.delay             = mainAlphaVal.delayIn;
            mainAlpher.from              = mainAlphaVal.start;
            mainAlpher.to                = 1.0f;

            mainAlpher.enabled           = true;
            mainAlpher.ResetToBeginning();
        }
        else
        {
            mainAlpher.duration          = mainAlphaVal.durationOut;
            mainAlpher.animationCurve    = mainAlphaVal.curveOut;
            mainAlpher.delay             = mainAlphaVal.delayOut;
            mainAlpher.from              = 1.0f;
            mainAlpher.to                = mainAlphaVal.end;

            mainAlpher.enabled            = true;
            mainAlpher.ResetToBeginning();
        }
    }

    private void OnStartFinished()
    {
        StartCoroutine(FPS_Finished());
    }

    /// <summary>
    /// Waits for the end of the frame before enabling input. onClick is assigned rather than added
    /// to, so repeated openings do not stack handlers.
    /// </summary>
    private IEnumerator FPS_Finished() 
    {
        yield return new WaitForEndOfFrame();

        btnBlur.onClick = delegate 
        { 
            FadeOut();
        };

        if(onStartFinished != null)
        {
            onStartFinished.Invoke();
        }

        AllowClick(true);
    }

    /// <summary>
    /// Data is cleared and the object hidden before the listener runs, so the listener can open the
    /// popup again with new data.
    /// </summary>
    private void OnCloseFinished()
    {
        ResetToBegin();
        transform.gameObject.SetActive(false);

        if(onCloseFinished != null)
        {
            onCloseFinished.Invoke();
        }
    }

    /// <summary>
    /// Only the reward data and provider are cleared. The cached default image and the tween
    /// settings stay.
    /// </summary>
    private void ResetToBegin()
    {
        mGlobalReward   = null;
        mRanksReward    = null;
        mProvider       = null;
    }
}
