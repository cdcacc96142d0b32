/*
 * Fills one leaderboard row, either from a LeaderboardRank with rank, name, level, score and a
 * downloaded Facebook profile picture, or as a placeholder for an empty position. SetRankColor
 * picks the row background from the rank, its parity and whether the row is the player's own.
 * Profile downloads run as coroutines, and a request counter with a stop flag keeps a late
 * download from overwriting a row that has since been refilled.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class GUILeaderboardDisplayUserRankInfoSlot : MonoBehaviour
{
	public UISprite slotSprite;
    public UITexture profileImageTexture;
    public UILabel rankNumberLabel;
    public UILabel usernameLabel;
    public UILabel levelLabel;
    public UILabel scoreLabel;

    public int maxTextNameLenght = 9;
    public int scoreMaxFully = 13;
    public int profileWidth = 54;
    public int profileHeight = 54;

    private LeaderboardRank mRankInfo;
    private UIDragScrollView mDragScrollView;

    private bool isMyRank = false;

    private TweenPosition mMover;

    private Texture2D defaultProfileImage;
    private bool isStopLoadFacebookProfileImage = false;
    private int mProfileImageRequest = 0;

    public void SetValueOnUserRankInfo(LeaderboardRank _rankInfo)
    {
        isMyRank = false;
        // The stop flag is raised first so a download still running for the row's previous user is
        // ignored; LoadFacebookProfileImage clears it again only when this user has a Facebook id.
        isStopLoadFacebookProfileImage = true;
        profileImageTexture.mainTexture = defaultProfileImage;

        mRankInfo = _rankInfo;
        rankNumberLabel.text = _rankInfo.Rank.ToString("#,0");
        int _scoreLength = _rankInfo.Score.ToString().Length;

        // The name limit grows as the score gets shorter: with scoreMaxFully 13 and a five-digit
        // score the limit becomes 100 + 8 = 108. A score longer than scoreMaxFully keeps the limit
        // from the previous call.
        if (_scoreLength <= scoreMaxFully)
        {
            int _maxTextNameLendgth = 100 + (scoreMaxFully - _scoreLength);
            maxTextNameLenght = _maxTextNameLendgth;
        }

        usernameLabel.text = GUILimitText.Get(_rankInfo.User.username, maxTextNameLenght, 3);
        levelLabel.text = "LV." + _rankInfo.User.level.ToString("#,0");
        scoreLabel.text = _rankInfo.Score.ToString("#,0");

        SetRankColor(_rankInfo);
        LoadFacebookProfileImage(_rankInfo.User.facebookId);
    }

    public void SetValueOnUserRankInfo(int _index)
    {
        isMyRank = false;
        mRankInfo = null;
        isStopLoadFacebookProfileImage = true;

        if (defaultProfileImage == null) {
            defaultProfileImage = Resources.Load<Texture2D>(ResourcePathBeta.Instance.Guest_Unknow_Image);
        }

        profileImageTexture.mainTexture = defaultProfileImage;
        // The placeholder shows index + 1, so index 0 shows as rank 1.
        rankNumberLabel.text = (1 + _index).ToString("#,0");
        usernameLabel.text = "-";
        levelLabel.text = "LV.-";
        scoreLabel.text = "-";

        SetRankColor(_index);
    }

    private void TestSetRankColor(int _rank)
    { 
        GUISpriteNameResident sr = GUISpriteNameResident.Instance;

        if (_rank == 1 && mRankInfo != null)
        {
            slotSprite.spriteName = sr.LB_Chart_On_Orange;
            return;
        }

        if (_rank % 2 == 0)
        {
            slotSprite.spriteName = sr.LB_Chart_On_Black;
        }
        else
        {
            slotSprite.spriteName = sr.LB_Chart_On_White;
        }
    }

    public void AllowDrag(bool _isAllow) {
        if (mDragScrollView != null) {
            mDragScrollView.enabled = _isAllow;
        }
    }

    public bool VerifyIsInVisibility(UIPanel _panel)
    {
        // A row counts as visible only if the panel can see its background sprite and its game
        // object is itself active.
        bool _isInPanel = _panel.IsVisible(slotSprite) && transform.gameObject.activeSelf;
        return _isInPanel;
    }

    private void SetRankColor(LeaderboardRank _rankInfo)
    {
        GUISpriteNameResident sr = GUISpriteNameResident.Instance;

        // Rank 1 is always orange, even on the player's own row; the player's row is otherwise
        // yellow, and other rows alternate by rank, so rank 4 is black and rank 3 white.
        if (_rankInfo.Rank == 1)
        {
            slotSprite.spriteName = sr.LB_Chart_On_Orange;
        }
        
        else if (!Player.Instance.UserId.Equals(_rankInfo.User.userId))
        {
            if (_rankInfo.Rank % 2 == 0)
            {
				slotSprite.spriteName = sr.LB_Chart_On_Black;
            }
            else
            {
                slotSprite.spriteName = sr.LB_Chart_On_White;
            }
        }
        else {
            slotSprite.spriteName = GUISpriteNameResident.Instance.LB_Chart_On_Yellow;
        }
    }

    private void SetRankColor(int _index)
    {
        GUISpriteNameResident sr = GUISpriteNameResident.Instance;

        // Placeholders alternate by index, not rank: index 0 (shown as rank 1) is black, index 1
        // white.
        if (_index % 2 == 0)
        {
            slotSprite.spriteName = sr.LB_Chart_On_Black;
        }
        else
        {
            slotSprite.spriteName = sr.LB_Chart_On_White;
        }
    }

    public void StayMyRank()
    {
    }

    public bool IsMyRank
    {
        get
        {
            // Recomputed from the stored rank on each read; placeholder rows keep the false set by
            // the setters.
            if (mRankInfo != null)
            {
                isMyRank = mRankInfo.User.userId.Equals(Player.Instance.UserId);
            }

            return isMyRank;
        }
    }

    public LeaderboardRank RankInfo
    {
        get { return mRankInfo; }
    }

    public TweenPosition Mover
    {
        get
        {
            // The TweenPosition component is looked up on first use and cached.
            if (mMover == null)
            {
                mMover = gameObject.GetComponent<TweenPosition>();
            }

            return mMover;
        }
    }

    private void LoadFacebookProfileImage(string _facebookId)
    {
        // The default picture is loaded on first use and shown while the download runs, or stays
        // if there is no id.
        if (defaultProfileImage == null)
        {
            defaultProfileImage = Resources.Load<Texture2D>(ResourcePathBeta.Instance.Guest_Unknow_Image);
        }

        profileImageTexture.mainTexture = defaultProfileImage;

        if (!String.IsNullOrEmpty(_facebookId))
        {
            // The flag is cleared for this request; a callback from an earlier request is dropped
            // because its request number no longer matches.
            isStopLoadFacebookProfileImage = false;
            int _request = ++mProfileImageRequest;
            StartCoroutine(_LoadFacebookProfileImage(_facebookId, delegate(Texture2D img)
            {
                if (!isStopLoadFacebookProfileImage && _request == mProfileImageRequest)
                {
                    profileImageTexture.mainTexture = img;
                    profileImageTexture.SetDimensions(profileWidth, profileHeight);
                }
            }));
        }
    }

    private IEnumerator _LoadFacebookProfileImage(string _id, Action<Texture2D> _callback)
    {
        string query = "http://graph.facebook.com/" + _id + "/picture";
        WWW www = new WWW(query);

        // The request is polled once per frame until done; on an error the callback gets null
        // instead of a texture, and the request is disposed after the callback returns.
        while (!www.isDone)
        {
            yield return null;
        }

        if (_callback != null)
        {
            Texture2D _res = www.error != null ? null : www.texture;
            _callback(_res);
        }
        www.Dispose();
    }
}
