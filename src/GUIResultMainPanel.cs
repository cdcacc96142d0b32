/*
 * Runs the end-of-stage result screen. Init records whether the result is Story or Leaderboard and
 * prepares the child panels; FadeIn then plays the band panel followed by the player panel, the
 * player panel alone, or the event result panel, and reports through onStartFinished. FadeOut
 * chooses what happens before leaving: a prompt about the featured friend, a rate-us popup, or
 * FadeOutLogic, which fades to black, destroys this object and loads the main map. Each branch of
 * the friend flow returns through After_Most, which clears the featured friend and calls FadeOut
 * again so the exit checks run a second time.
 */
using System;
using UnityEngine;

public class GUIResultMainPanel : MonoBehaviour, GUIIFadeMainPanel
{
	public enum ResultType
	{
		Story,
		Leaderboard
	}

	public TweenAlpha blackCloseAlpher;

	public GUIAlphaValue blackCloseAlphaVal;

	public UILabel chapterNameLabel;

	public UILabel stageNameLabel;

	public UITexture backgroundTexture;

	public Transform titleNameElement;

	public GUIResultUnderButton btnUnder;

	public GUIResultSkipButton btnSkip;

	public GUIResultBandPanel bandPanel;

	public GUIResultPlayerPanel playerPanel;

	public GUIResultEvent eventResultPanel;

	/// <summary>
	/// Set by Init. It picks which child panels SetValueOnStart prepares and which ones FadeIn
	/// plays.
	/// </summary>
	private ResultType mResultType;

	/// <summary>
	/// While this is non-null, FadeOut shows the friend prompt instead of leaving. After_Most sets
	/// it back to null.
	/// </summary>
	private FriendData featuring;

	private Sprite featuringImage;

	/// <summary>
	/// Only FadeOutLogic assigns this. OnCloseFinished runs it before destroying the object, so the
	/// main map loads only on the fade-out path.
	/// </summary>
	private Action onInsideCloseFinished;

	public Action onStartFinished { get; set; }

	public Action<bool> onCloseFinished { get; set; }

	public FriendData Featuring
	{
		get
		{
			return featuring;
		}
		set
		{
			featuring = value;
		}
	}

	public Sprite FeaturingImage
	{
		get
		{
			return featuringImage;
		}
		set
		{
			featuringImage = value;
		}
	}

	/// <summary>
	/// Call this before FadeIn. FadeIn branches on mResultType and expects the panels that
	/// SetValueOnStart initialised.
	/// </summary>
	public void Init(ResultType _type)
	{
		mResultType = _type;
		btnUnder.AllowClick(false);
		SetValueOnStart();
	}

	public void FadeIn()
	{
		if (mResultType == ResultType.Story)
		{
			// This check must agree with SetValueOnStart, which initialises the band panel only
			// when the deck is non-empty. In that case the band panel reports start-finished, and
			// its onNext hands over to the player panel.
			if (DynamicSingleton<DataManager>.Instance.Deck.Count > 0)
			{
				bandPanel.onStartFinished = OnStartFinished;
				bandPanel.onNext = delegate
				{
					playerPanel.FadeIn();
				};
				bandPanel.FadeIn();
			}
			else
			{
				playerPanel.onStartFinished = OnStartFinished;
				playerPanel.FadeIn();
			}
		}
		else
		{
			eventResultPanel.onStartFinished = OnStartFinished;
			eventResultPanel.FadeIn();
		}
	}

	private void FadeOutLogic()
	{
		// This is assigned before the tween starts so that OnCloseFinished picks it up when the
		// black fade completes.
		onInsideCloseFinished = delegate
		{
			DynamicSingleton<SceneLoader>.Instance.LoadMainMapScene();
		};
		Singleton<GUIResultBackgroundManager>.Instance.SleepMainSound(0.15f, 0f);
		// Passing false tweens the black overlay from 0 to blackCloseAlphaVal.end.
		// OnCloseFinished(true) then runs the map load and destroys this panel.
		PlayBlackCloseAlphaOnTween(false, delegate
		{
			OnCloseFinished(true);
		});
	}

	public void FadeOut()
	{
		// The featured friend prompt takes priority. The rate-us checks run only after After_Most
		// has cleared Featuring.
		if (Featuring == null)
		{
			// Inside the editor the rate-us popup is skipped entirely.
			if (!Application.isEditor)
			{
				Stage stage = DynamicSingleton<DataManager>.Instance.FindCurrentStage();
				if (stage != null)
				{
					// No popup is shown after the first chapter of the Destra or Festa region.
					if (stage.Region == Region.Destra && stage.Chapter.Sequence == 1)
					{
						FadeOutLogic();
					}
					else if (stage.Region == Region.Festa && stage.Chapter.Sequence == 1)
					{
						FadeOutLogic();
					}
					else if (!Player.Instance.IsRateUsRewarded && !Player.Instance.IsNeverShowRatePopUp)
					{
						// This key holds DateTime ticks, written by the REMIND branch of
						// OnRatePopUpClose. An empty value means the player was never reminded, so
						// the popup shows at once.
						string @string = PlayerPrefs.GetString("LastestShowRateUsPopUp");
						if (string.IsNullOrEmpty(@string))
						{
							CreateRateUsPopUp();
						}
						else
						{
							long ticks = long.Parse(@string);
							DateTime dateTime = new DateTime(ticks);
							// Days counts whole days only. A gap of 23h59m gives 0 and skips the
							// popup; a gap of 25h gives 1 and shows it.
							if ((DateTime.Now - dateTime).Days >= 1)
							{
								CreateRateUsPopUp();
							}
							else
							{
								FadeOutLogic();
							}
						}
					}
					else
					{
						FadeOutLogic();
					}
				}
				else
				{
					FadeOutLogic();
				}
			}
			else
			{
				FadeOutLogic();
			}
		}
		else
		{
			OpenFeaturingUserTextbox();
		}
	}

	/// <summary>
	/// Clearing Featuring means the next FadeOut skips the friend prompt and moves on to the
	/// rate-us and exit checks, so the prompt is not shown again.
	/// </summary>
	private void After_Most()
	{
		FeaturingImage = null;
		Featuring = null;
		FadeOut();
	}

	private void CreateRateUsPopUp()
	{
		MobileNativeRateUs mobileNativeRateUs = new MobileNativeRateUs(Localization.Get("rate_us_pop_up_title"), Localization.Get("rate_us_pop_up_text"));
		mobileNativeRateUs.SetAppleId("YOUR_APPLE_APP_ID");
		mobileNativeRateUs.SetAndroidAppUrl("https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID");
		mobileNativeRateUs.OnComplete += OnRatePopUpClose;
		mobileNativeRateUs.Start();
	}

	private void OnRatePopUpClose(MNDialogResult result)
	{
		// RATED claims the reward. REMIND stores the current time, which starts the one-day wait
		// checked in FadeOut. DECLINED sets the never-show flag.
		switch (result)
		{
		case MNDialogResult.RATED:
			RateUsGetReward();
			break;
		case MNDialogResult.REMIND:
			PlayerPrefs.SetString("LastestShowRateUsPopUp", DateTime.Now.Ticks.ToString());
			FadeOutLogic();
			break;
		case MNDialogResult.DECLINED:
			Player.Instance.IsNeverShowRatePopUp = true;
			FadeOutLogic();
			break;
		}
	}

	private void RateUsGetReward()
	{
		// An error offers a retry. An amount of 0 marks the reward as taken and leaves without a
		// popup. Any other amount marks it as taken and leaves once the reward popup closes.
		DynamicSingleton<DataManager>.Instance.GetsRateUsReward(delegate(string error, int amount)
		{
			if (error != null)
			{
				PopupWindow popupWindow = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL);
				popupWindow.headerLabel.text = Localization.Get("error_header");
				popupWindow.descriptionLabel.text = Localization.Get("error_text");
				popupWindow.okLabel.text = Localization.Get("retry_label");
				// OK repeats the whole request. Cancel leaves without setting IsRateUsRewarded, so
				// the popup can be offered again on a later result.
				popupWindow.onSelected = delegate(bool ok)
				{
					if (ok)
					{
						RateUsGetReward();
					}
					else
					{
						FadeOutLogic();
					}
				};
			}
			else if (amount == 0)
			{
				Player.Instance.IsRateUsRewarded = true;
				FadeOutLogic();
			}
			else
			{
				Player.Instance.IsRateUsRewarded = true;
				PopupWindow rewardWindow = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.NO_BUTTON);
				rewardWindow.headerLabel.text = Localization.Get("rate_us_reward_head");
				rewardWindow.descriptionLabel.text = Localization.Get("rate_us_reward_text");
				rewardWindow.onClosed = delegate
				{
					FadeOutLogic();
				};
			}
		});
	}

	/// <summary>
	/// Registers this panel with the background manager, hides the black overlay and all three
	/// child panels so that FadeIn reveals only the chosen ones, then fills the chapter and stage
	/// labels.
	/// </summary>
	private void SetValueOnStart()
	{
		Singleton<GUIResultBackgroundManager>.Instance.ResultMainPanel = this;
		blackCloseAlpher.GetComponent<UIRect>().alpha = 0f;
		bandPanel.gameObject.SetActive(false);
		playerPanel.gameObject.SetActive(false);
		eventResultPanel.gameObject.SetActive(false);
		base.transform.gameObject.SetActive(true);
		if (mResultType == ResultType.Story)
		{
			chapterNameLabel.text = DynamicSingleton<SceneLoader>.Instance.SelectedStage.ChapterName.ToUpper();
			stageNameLabel.text = DynamicSingleton<SceneLoader>.Instance.SelectedStage.Name.ToUpper();
			bool hasBandPanel = false;
			if (DynamicSingleton<DataManager>.Instance.Deck.Count > 0)
			{
				bandPanel.Init();
				hasBandPanel = true;
			}
			// Passes true exactly when no band panel comes first. This matches the FadeIn branch
			// in which the player panel reports start-finished itself.
			playerPanel.Init(!hasBandPanel);
		}
		else
		{
			chapterNameLabel.text = DynamicSingleton<SceneLoader>.Instance.SelectedStage.ChapterName.ToUpper();
			stageNameLabel.text = DynamicSingleton<SceneLoader>.Instance.SelectedStage.Name.ToUpper();
			eventResultPanel.Init();
		}
	}

	private void OnStartFinished()
	{
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	/// <summary>
	/// The order matters. The inside callback (the map load) runs first, then Destroy, then the
	/// outer callback. Unity delays Destroy until the end of the frame, so onCloseFinished still
	/// runs on a live instance.
	/// </summary>
	public void OnCloseFinished(bool _isTomainmap)
	{
		if (onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}
		UnityEngine.Object.Destroy(base.gameObject);
		if (onCloseFinished != null)
		{
			onCloseFinished(_isTomainmap);
		}
		else if (_isTomainmap)
		{
			UnityEngine.Debug.Log("on close finished : not set");
		}
	}

	/// <summary>
	/// Clearing onFinished stops a callback left from an earlier fade from firing. A fade-in tweens
	/// from blackCloseAlphaVal.start to 1; a fade-out tweens from 0 to blackCloseAlphaVal.end.
	/// </summary>
	public void PlayBlackCloseAlphaOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (blackCloseAlpher.onFinished.Count > 0)
		{
			blackCloseAlpher.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			blackCloseAlpher.duration = blackCloseAlphaVal.durationIn;
			blackCloseAlpher.delay = blackCloseAlphaVal.delayIn;
			blackCloseAlpher.animationCurve = blackCloseAlphaVal.curveIn;
			blackCloseAlpher.from = blackCloseAlphaVal.start;
			blackCloseAlpher.to = 1f;
			blackCloseAlpher.enabled = true;
			blackCloseAlpher.ResetToBeginning();
		}
		else
		{
			blackCloseAlpher.duration = blackCloseAlphaVal.durationOut;
			blackCloseAlpher.delay = blackCloseAlphaVal.delayOut;
			blackCloseAlpher.animationCurve = blackCloseAlphaVal.curveOut;
			blackCloseAlpher.from = 0f;
			blackCloseAlpher.to = blackCloseAlphaVal.end;
			blackCloseAlpher.enabled = true;
			blackCloseAlpher.ResetToBeginning();
		}
		blackCloseAlpher.SetOnFinished(callback);
	}

	/// <summary>
	/// Shows the featured friend, their image and the stage summary in a message box. The box's
	/// blur button is disabled both after it opens and after the card opens.
	/// </summary>
	private void OpenFeaturingUserTextbox()
	{
		GUIMsgMainTextBox msg = Singleton<GUIResultBackgroundManager>.Instance.CreateMessageTextBoxMainPanel();
		msg.FadeIn(Featuring, FeaturingImage, DynamicSingleton<DataManager>.Instance.StagePassedSummary);
		msg.onStartFinished = delegate
		{
			msg.btnBlur.AllowClick(false);
		};
		msg.onOpenCardFinished = delegate
		{
			msg.btnBlur.AllowClick(false);
		};
		// A selection closes the box first and then acts on the button: Confirm sends the friend
		// request, and Cancel goes to After_Most. Without a selection, the box's own close leads
		// to After_Most.
		msg.onSelect = delegate(bool isSelect, GUIDialogButtonType msgType)
		{
			if (isSelect)
			{
				msg.onCloseFinished = delegate
				{
					if (msgType == GUIDialogButtonType.Confirm)
					{
						SendFriendRequest();
					}
					if (msgType == GUIDialogButtonType.Cancel)
					{
						After_Most();
					}
				};
				msg.FadeOut();
			}
			else
			{
				msg.onCloseFinished = delegate
				{
					After_Most();
				};
			}
		};
	}

	private void SendFriendRequest()
	{
		// The loading box covers the request and is faded out first thing in the callback,
		// whatever the result.
		GUIEvolutionLoading loadingBox = Singleton<GUIResultBackgroundManager>.Instance.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue);
		DynamicSingleton<DataManager>.Instance.SendFriendRequest(Featuring, delegate(string _error, FriendOperationResponse _res)
		{
			loadingBox.FadeOut();
			if (_error != null)
			{
				PopupWindow msgPopup = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY);
				msgPopup.HeaderLabel = _error;
				msgPopup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				// onClosed is assigned inside onSelected so that the retry or the exit starts only
				// after the error popup has finished closing.
				msgPopup.onSelected = delegate(bool ok)
				{
					msgPopup.onClosed = delegate
					{
						if (ok)
						{
							SendFriendRequest();
						}
						else
						{
							After_Most();
						}
					};
				};
			}
			else
			{
				PopupWindow popupWindow = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY);
				popupWindow.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.add_friend_success_head);
				popupWindow.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.add_friend_success_text).Replace("{name}", Featuring.username);
				popupWindow.onClosed = delegate
				{
					// Featuring is still set at this point, because After_Most has not yet run on
					// this path.
					OnAddFriendRespond(Featuring, _res);
				};
			}
		});
	}

	private void OnAddFriendRespond(FriendData _friend, FriendOperationResponse _res)
	{
		// If the player's own friend list is full, an extension is offered. If the other player's
		// list is full, the player is told. Otherwise the flow goes straight to the exit checks.
		if (_res.MyFriendIsFull)
		{
			int extendNumberPrice = DynamicSingleton<DataManager>.Instance.ExtendLimitFriendsNumberPrice;
			int extendNumberSize = DynamicSingleton<DataManager>.Instance.ExtendLimitFriendsNumberSize;
			PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL);
			msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.my_friend_full_head);
			// The "#,0" format groups digits, so a price of 1500 shows as "1,500" in cultures that
			// use commas.
			msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.my_friend_full_add_text).Replace("{price}", extendNumberPrice.ToString("#,0")).Replace("{unit}", extendNumberSize.ToString("#,0"));
			msg.onSelected = delegate(bool ok)
			{
				msg.onClosed = delegate
				{
					if (ok)
					{
						// The price is checked against the local diamond count before any request
						// is sent. If the player cannot afford it, the shop is offered instead.
						if (extendNumberPrice > Player.Instance.Diamonds)
						{
							// msg is reassigned to the new popup. The lambda below captures the
							// variable, so its onClosed is set on this second popup and not on the
							// first.
							msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL);
							msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_head);
							msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_text);
							msg.onSelected = delegate(bool _ok)
							{
								msg.onClosed = delegate
								{
									if (_ok)
									{
										OpenMelodainStoneShop();
									}
									else
									{
										After_Most();
									}
								};
							};
						}
						else
						{
							RequestExtendFriendSlot();
						}
					}
					else
					{
						After_Most();
					}
				};
			};
		}
		else if (_res.TheirFriendIsFull)
		{
			PopupWindow popupWindow = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY);
			popupWindow.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.their_friend_full_head);
			popupWindow.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.their_friend_full_text);
			popupWindow.onClosed = delegate
			{
				After_Most();
			};
		}
		else
		{
			After_Most();
		}
	}

	private void RequestExtendFriendSlot()
	{
		GUIEvolutionLoading loadingBox = Singleton<GUIResultBackgroundManager>.Instance.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue);
		// An error offers a retry or an exit. Success goes straight to the exit checks through
		// After_Most.
		DynamicSingleton<DataManager>.Instance.ExtendLimitFriendsNumber(delegate(string _error)
		{
			loadingBox.FadeOut();
			if (_error != null)
			{
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL);
				msg.HeaderLabel = _error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msg.onSelected = delegate(bool ok)
				{
					msg.onClosed = delegate
					{
						if (ok)
						{
							RequestExtendFriendSlot();
						}
						else
						{
							After_Most();
						}
					};
				};
			}
			else
			{
				After_Most();
			}
		});
	}

	private void OpenMelodainStoneShop()
	{
		MelodianStoneShop melodianStoneShop = MelodianStoneShop.Show(NGUITools.GetRoot(gameObject), true);
		// The head status bar is refreshed after a purchase. Closing the shop returns to the exit
		// checks, not to the extension offer.
		melodianStoneShop.onBuySuccess = delegate
		{
			Singleton<GUIResultBackgroundManager>.Instance.HeadStatusBar.UpdateValue();
		};
		melodianStoneShop.onCloseFinished = delegate
		{
			After_Most();
		};
	}
}
