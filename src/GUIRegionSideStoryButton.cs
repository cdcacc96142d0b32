/*
 * Side-story slot button: SetValue stores the SideStory as the button's value, tags it as a
 * Chapter button, loads its slot image by side-story id, shows the upper-cased name and applies
 * the New or Clear status marker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIRegionSideStoryButton : GUIRegionBaseButton
{
    #region -Fields-

    #region Const

    #endregion

    #region Private

    #endregion

    #region Public

    /// <summary>
    /// Pairs of side-story id and slot image name searched by FindImageName, which returns the
    /// first match.
    /// </summary>
    public List<InnerSlotPathValue> slotImages;

    #endregion

    #region Protected

    #endregion

    #region -Initialization & Unload-

    #endregion

    #region -Variables Inside Class-

    [System.Serializable]
    public class InnerSlotPathValue
    {
        public int id;
        public string imageName;
    }

    #endregion

    #endregion

    #region -Unity Message-

    #endregion

    #region -Action Interface-

    #endregion

    #region -Behavior Methods-

    #region Dependency

    #endregion

    #region InterfaceMethod

    #endregion

    #region VirtualMethod

    #endregion

    #region CustomMethod

    public void SetValue(SideStory _sideStory, GUIRegionMainPanel.DataStatus _status)
    {
        mValue = _sideStory;
        buttonType = GUIRegionMainPanel.ButtonType.Chapter;
        // Same folder as GUIRegionMainPanel.IMAGE_PATH; a missing asset leaves the slot without a
        // texture.
        string path = "GUI/Region/Images/" + FindImageName(_sideStory.Id);
        slotTexture.mainTexture = Resources.Load(path) as Texture2D;
        nameLabel.text = _sideStory.Name.ToUpper();
        Validation(_status);
    }

    public string FindImageName(int _id)
    {
        InnerSlotPathValue value = slotImages.Find(x => x.id == _id);
        return value.imageName;
    }
    #endregion

    #region OverrideMethod

    #endregion

    #region EventHandler

    #endregion

    #region MessageHandler

    #endregion

    #region DebugAndTest

    #endregion

    #endregion

    #region -Properties-

    #endregion

}
