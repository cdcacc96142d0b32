/*
 * Fills one entry of the daily announcement list. It sets the upper-cased title or hides it, loads
 * the announcement image through DataManager, and moves the description's top anchor depending on
 * which parts are present. The owning panel reads LoadImageFinished and subscribes
 * onLoadImageFinished to lay the list out again once an image arrives.
 */
using System;

using UnityEngine;



public class GUIDailyAnnounceImageContentBlog : MonoBehaviour, GUIIDailyContentBlog
{
    public UILabel titleLabel;
    public UITexture profileImageTexture;
    public UILabel descriptionLabel;
    public UIWidget goldBarWidget;

    public int imageEmptyADVAnchor = 208;
    public int descEmptyADVAnchor = 10;
    public int descNotEmptyADVAnchor = -16;

    /// <summary>
    /// False only while an image request is pending; entries with no image URL start as finished.
    /// </summary>
    bool loadImageFinished = false;

    Announcement mAnnouncement;

    public void SetValueOnAnnouncementBlog(Announcement _announcement, UITable _table)
    {
        mAnnouncement = _announcement;
        if (string.IsNullOrEmpty(_announcement.Title))
        {
            titleLabel.gameObject.SetActive(false);
        }
        else
        {
            titleLabel.text = _announcement.Title.ToUpper();
            titleLabel.gameObject.SetActive(true);
        }

        bool verifyImage = !string.IsNullOrEmpty(_announcement.ImageUrl);
        loadImageFinished = !verifyImage;
        if (verifyImage)
        {
            // onLoadImageFinished is read when the callback runs, so a handler assigned after this
            // method returns still fires for an image that arrives later. SetImage keeps the
            // current texture when the image is null.
            DynamicSingleton<DataManager>.Instance.GetImage(_announcement.ImageUrl, (string _error, Texture2D _image) =>
            {
                SetImage(_image);

                if (onLoadImageFinished != null)
                {
                    onLoadImageFinished();
                }
                loadImageFinished = true;
            });
        }

        profileImageTexture.gameObject.SetActive(verifyImage);

        VerifyDescription(_announcement.Message);

        // This runs after VerifyDescription so it wins. With no image the anchor ends at
        // imageEmptyADVAnchor (208 by default) whatever the message is: an empty message first
        // sets 10, then 208.
        if (!verifyImage)
        {
            descriptionLabel.topAnchor.absolute = imageEmptyADVAnchor;
        }
    }

    void VerifyDescription(string _description)
    {
        if (string.IsNullOrEmpty(_description))
        {
            descriptionLabel.topAnchor.absolute = descEmptyADVAnchor;
        }
        else
        {
            descriptionLabel.topAnchor.absolute = descNotEmptyADVAnchor;
        }

        descriptionLabel.text = _description;
    }

    public void SetImage(Texture2D _image)
    {
        if (_image != null)
        {
            profileImageTexture.mainTexture = _image;
            // Resizes the widget to the texture's own pixel size.
            profileImageTexture.MakePixelPerfect();
        }
    }

    public void ShowGoldBar()
    {
        goldBarWidget.gameObject.SetActive(true);
    }

    public void CloseGoldBar()
    {
        goldBarWidget.gameObject.SetActive(false);
    }

    public Announcement Announce
    {
        get
        {
            return mAnnouncement;
        }
    }

    public Action onLoadImageFinished;
    public bool LoadImageFinished
    {
        get
        {
            return loadImageFinished;
        }
    }
}
