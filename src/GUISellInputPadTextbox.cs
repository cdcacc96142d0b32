/*
 * Numeric keypad for choosing how many of an item to sell. The public FadeIn binds the buttons,
 * resets the quantity and, after a short wait, scales the pad in. OnFinished closes each fade
 * phase, enabling buttons after fade-in and deactivating the pad after fade-out.
 * NotifyOnInputButton builds the quantity digit by digit, shows it with the sell total in Oz, and
 * reports it through onInputNumber.
 */
using System;


using UnityEngine;

public class GUISellInputPadTextbox : MonoBehaviour {
  public System.Action<int> onInputNumber;
  public System.Action onStartFinished;
  public System.Action onCloseFinished;

  public TweenScale mainScale;
  public float durationIn = 0.3f;
  public float delayIn;
  public float durationOut = 0.3f;
  public float delayOut;

  public AnimationCurve curveIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
  /// <summary>
  /// A start tangent of 2 and an end tangent of 0 make the closing scale change fast at first and
  /// slow at the finish.
  /// </summary>
  public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(1f, 1f, 0f, 0f));


  public UILabel inputLabel;
  public UILabel calOzLabel;

  public GUIButtonInputSellPadTextbox[] buttons;

  ItemGroup myItem;

  public GameObject soundPrefab;
  /// <summary>
  /// Looked up in the private FadeIn, so button sounds work only after the pad has faded in at
  /// least once.
  /// </summary>
  GUIMainSound guiSound;

  int quantity;

  bool isFadeIn;
  bool isFadeOut;

  public void NotifyOnInputButton(GUIButtonInputSellPadTextbox _button) {
    if (_button.buttonType == GUIButtonInputSellPadTextbox.ButtonType.Number) {
      guiSound.OkPlaySound(true);
      // Old Data
      int _quantity = 0;
      // At 0 the pressed digit replaces the value instead of being appended, so no leading zero
      // appears.
      if (quantity == 0) {
        // Try get selected number
        _quantity = Convert.ToInt32(_button.inputNumber);

        if (_quantity > myItem.number) {
          _quantity = 0;
        }

        inputLabel.text = _quantity.ToString("#,0");
      } else {
        // Concat old number
        string _oldQuan = quantity.ToString();
        // Digits are appended as text: quantity 12 and digit 3 give 123. If the item only has 100,
        // the entry resets to 0 instead of being capped.
        string _concatQuan = _oldQuan + _button.inputNumber;

        // Concat and convert to int
        _quantity = Convert.ToInt32(_concatQuan);

        if (_quantity > myItem.number) {
          _quantity = 0;
        }

        inputLabel.text = _quantity.ToString("#,0");
      }

      quantity = _quantity;

      // The total shown is quantity times the item's sell price, e.g. 12 × 50 = 600.
      int _calculateOz = _quantity * myItem.itemDetails.sell;
      calOzLabel.text = _calculateOz.ToString("#,0");
    }

    // Delete number
    if (_button.buttonType == GUIButtonInputSellPadTextbox.ButtonType.BackSpace) {
      guiSound.CancelPlaySound(true);
      // Cal Quantity
      int _quantity = 0;
      // A single visible character means one digit or the 0 placeholder, so backspace lands at 0.
      // Otherwise the last digit of quantity is dropped, e.g. 123 becomes 12; separators in the
      // label only add to its length.
      if (inputLabel.text.Length <= 1) {
        inputLabel.text = "0";
        _quantity = 0;
      } else {
        // Remove last digit
        string _quan = quantity.ToString();
        string _concatQuan = _quan.Remove(_quan.Length - 1);

        // Convert to int
        _quantity = Convert.ToInt32(_concatQuan);

        inputLabel.text = _quantity.ToString("#,0");
      }

      quantity = _quantity;

      int _calculateOz = _quantity * myItem.itemDetails.sell;
      calOzLabel.text = _calculateOz.ToString("#,0");
    }

    // Raised for every button press, including types other than Number and BackSpace, with the
    // current quantity.
    if (null != onInputNumber) {
      // Notify number
      onInputNumber(quantity);
    }
  }

  string FadeIn(string _trueFade) {
    if (null == guiSound) {
      guiSound = soundPrefab.GetComponent<GUIMainSound>();
    }

    PlayOnTween(true);

    isFadeIn = true;
    isFadeOut = false;

    return _trueFade;
  }

  void PlayOnTween(bool _isFadeIn) {
    if (_isFadeIn) {
      mainScale.enabled = true;
      mainScale.duration = durationIn;
      mainScale.delay = delayIn;
      mainScale.animationCurve = curveIn;
      mainScale.from = Vector3.zero;
      mainScale.to = Vector3.one;

      mainScale.ResetToBeginning();
    } else {
      mainScale.enabled = true;
      mainScale.duration = durationOut;
      mainScale.delay = delayOut;
      mainScale.animationCurve = curveOut;
      mainScale.from = Vector3.one;
      mainScale.to = Vector3.zero;

      mainScale.ResetToBeginning();
    }
  }

  /// <summary>
  /// isFadeIn and isFadeOut decide which phase is closing, and each flag is cleared so its step
  /// runs only once.
  /// </summary>
  public void OnFinished() {
    if (isFadeIn) {
      mainScale.enabled = false;

      // Notify start fading finished
      if (null != onStartFinished) {
        onStartFinished();
      }

      AllowClick(true);

      // Reset State
      isFadeIn = false;
    }

    if (isFadeOut) {
      mainScale.enabled = false;

      // Notify closed fading finished
      if (null != onCloseFinished) {
        onCloseFinished();
      }

      transform.gameObject.SetActive(false);

      // Reset State
      isFadeOut = false;
    }
  }

  public void FadeIn(GUIMsgMainTextBox _activeMainTextbox, ItemGroup _item) {
    // Buttons stay disabled from here until OnFinished ends the fade-in.
    AllowClick(false);

    // Sync slot data
    foreach (GUIButtonInputSellPadTextbox _buttom in buttons) {
      _buttom.SetValueOnSlot(this);
    }

    quantity = 0;
    inputLabel.text = quantity.ToString();
    calOzLabel.text = quantity.ToString();

    myItem = _item;

    // Scale stays at zero while the pad waits 0.024 seconds, after which WaitForDataStreming
    // starts the scale-in tween.
    transform.localScale = Vector3.zero;
    transform.gameObject.SetActive(true);

    StartCoroutine(WaitForDataStreming(0.024f));
  }

  public void FadeOut() {
    PlayOnTween(false);

    isFadeIn = false;
    isFadeOut = true;

    // The item is dropped on closing; the public FadeIn supplies a new one before the pad is shown
    // again.
    myItem = null;
  }

  System.Collections.IEnumerator WaitForDataStreming(float _time) {
    yield return new WaitForSeconds(_time);
    FadeIn("True Fading");
  }

  public void AllowClick(bool _isAllow) {
    // Allow Buttons Click
    foreach (GUIButtonInputSellPadTextbox _buttom in buttons) {
      _buttom.AllowClick(_isAllow);
    }
  }

  public int Quantity {
    get { return quantity; }
  }
}
