/*
 * Phantom key slot for the trade popup. The PhantomKey overload caches the key through the base
 * class, wires the image's press component to raise onPressed with that key, and rebuilds the
 * status tags.
 */
using System;

using UnityEngine;

public class GUIMsgTradePopupPhantomkeyNoteSlot : GUIPhantomkeyBaseNoteSlotInfo {
  GUIPressImageOnStable2D btnImagePress;

  public System.Action<PhantomKey> onPressed;

  public void SetValueOnPhantomkeySlot(PhantomKey _phantomkey, Sprite _image) {
    // Cache
    base.SetValue(_phantomkey, _image);
    // Set Value
    SetValueOnImageButton();
    // Check State
    CheckStatusTag();
  }

  /// <summary>
  /// Only clears the name and sets the image; it neither wires the press handler nor updates tags.
  /// </summary>
  public void SetValueOnPhantomkeySlot(EnemyDetails _detail, Sprite _image) {
    // Clear Name
    SetPhantomkeyName(null);
    // Set Image
    SetImage(_image);
  }

  void OnImagePress() {
    // Regist Event
    if (null != onPressed) {
      onPressed(this.Value);
    }
  }

  void SetValueOnImageButton() {
    if (null == btnImagePress) {
      btnImagePress = profileImage2dSprite.GetComponent<GUIPressImageOnStable2D>();
    }
    btnImagePress.onPressed = delegate() {
      OnImagePress();
    };
  }

  public void AllowClick(bool _isAllow) {
    // btnImagePress exists only after the PhantomKey overload has run, so before that this call
    // does nothing.
    if (null != btnImagePress) {
      btnImagePress.AllowClick(_isAllow);
    }
  }

  protected override void CheckStatusTag() {
    // The tag animation is found or added, and initialised, only once per slot.
    if (null == tagAnimation) {
      tagAnimation = this.gameObject.GetComponent<GUITagStatusAnimation>();
      if (null == tagAnimation) {
        tagAnimation = this.gameObject.AddComponent<GUITagStatusAnimation>();
      }
      tagAnimation.InitSet(tagStatusSprite, tagStatusLabel);
    }

    tagAnimation.Clear();
    int tagListNumber = 0;
    // An empty durability adds a single No_Soul tag at index 0; otherwise the cleared animation
    // plays with no tags.
    if (Value.IsDurabilityEmpty) {
      GUITagStatusType _type = GUITagStatusType.No_Soul;

      tagAnimation.tags[tagListNumber] = _type;
      tagAnimation.spriteNames[tagListNumber] = tagAnimation.getTagSpriteName(_type);
      tagListNumber++;
    }

    tagAnimation.Play();
  }
}
