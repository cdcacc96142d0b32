/*
 * Builds a panel of toggle balls for either musician instrument types or genres, slides it in and
 * out with a position tween, and reports the enabled balls as one combined flags value. A
 * CreatPanel overload chooses the mode, stores the starting flags and instantiates the balls, so
 * it has to run before FadeIn, FadeOut or AllowClick, which touch only the array for the current
 * mode. Each ball click blocks input and plays a scale tween, and afterwards makes sure at least
 * one ball stays enabled.
 */
using UnityEngine;
using System;


public class GUISortTypeBallPanel : MonoBehaviour
{
	//--------------------------------------------
	// Enum
	//--------------------------------------------
	public enum BallPanelType
	{
		MusicianType = 0,
		GenreType,
	} BallPanelType ballPanelType = BallPanelType.MusicianType;

	//--------------------------------------------
	// Inspector
	//--------------------------------------------
	public TweenPosition widgetMoved;
	
	public GUIMoveValue moveVal;

	public UILabel barNameLabel;
	public UIGrid ballGrid;
	public GameObject musicianBallPref;
	public GameObject genreBallPref;
	
	//--------------------------------------------
	// Fields
	//--------------------------------------------
	GUISortBallTypeButton[] musicianBalls;
	GUIGenreBallSortButton[] genreBalls;
	
	/// <summary>
	/// These are the starting selections passed to CreatPanel; a ball starts enabled only when
	/// every bit of its type is present in them.
	/// </summary>
	MusicalInstrument myMusicianFlags = (MusicalInstrument)0;
	Genre myGenreFlags = Genre.None;
	
	//--------------------------------------------
	// Event
	//--------------------------------------------
	public System.Action onStartFinished;
	/// <summary>
	/// Raised when the slide-in or slide-out tween completes; either callback may be null.
	/// </summary>
	public System.Action onCloseFinished;

	//--------------------------------------------
	// Procedure
	//--------------------------------------------
	public void FadeIn()
	{
		// Input stays off during the slide, and nothing here turns it back on; that is left to an
		// onStartFinished handler or a later AllowClick(true).
		AllowClick(false);
		PlayOnTween(true);
	}

	public void FadeOut()
	{
		AllowClick(false);
		PlayOnTween(false);
	}

	public void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality makes a destroyed panel compare equal to null, so calls that
		// arrive after destruction return early.
		if (this == null) return;
		if (ballPanelType == BallPanelType.MusicianType)
		{
			for (int i = 0; i < musicianBalls.Length; i ++)
			{
				// Only the current mode's array gets created, so the other array may still be null
				// and is left untouched.
				musicianBalls[i].AllowClick(_isAllow);
			}
		}

		if (ballPanelType == BallPanelType.GenreType)
		{
			foreach (GUIGenreBallSortButton ball in genreBalls)
			{
				ball.AllowClick (_isAllow);
			}
		}
	}

	public void CreatPanel(MusicalInstrument _flags)
	{
		myMusicianFlags = _flags;

		ballPanelType = BallPanelType.MusicianType;
		SetValueOnStart();
	}

	public void CreatPanel(Genre _flags)
	{
		myGenreFlags = _flags;

		ballPanelType = BallPanelType.GenreType;
		SetValueOnStart();
	}
	
	/// <summary>
	/// Shared setup for both modes. It places the widget at moveVal.start so FadeIn slides from
	/// there, and lays the grid out four per row in 88 by 85 cells, so the five musician balls wrap
	/// onto a second row.
	/// </summary>
	void SetValueOnStart()
	{
		//--------------------------------------------
		// Widget Move
		//--------------------------------------------
		widgetMoved.gameObject.transform.localPosition = moveVal.start;
		
		//--------------------------------------------
		// Aptitude Setting
		//--------------------------------------------
		ballGrid.arrangement = UIGrid.Arrangement.Horizontal;
		ballGrid.maxPerLine = 4;
		ballGrid.cellWidth = 88f;
		ballGrid.cellHeight = 85f;
		
		if (ballPanelType == BallPanelType.MusicianType)
		{
			CreateMusicianTypeBalls();
		}
		
		if (ballPanelType == BallPanelType.GenreType)
		{
			CreateGenreTypeBalls();
		}
	}
	
	void CreateMusicianTypeBalls()
	{
		barNameLabel.text = "musician type".ToUpper();
		
		MusicalInstrument[] types = new MusicalInstrument[] 
		{
			MusicalInstrument.String,
			MusicalInstrument.Percussion,
			MusicalInstrument.Wind,
			MusicalInstrument.Keyboard,
			MusicalInstrument.Mystery,
		};
		
		musicianBalls = new GUISortBallTypeButton[types.Length];
		for (int i = 0; i < musicianBalls.Length; i ++)
		{
			musicianBalls[i] = FunctionBeta.CreatePrefab<GUISortBallTypeButton>(musicianBallPref, ballGrid.transform);
			// A ball starts disabled when the flags lack any bit of its type, e.g. flags of
			// String|Wind leave Percussion, Keyboard and Mystery disabled.
			if ((myMusicianFlags & types[i]) != types[i]) musicianBalls[i].SetOnMusicianTypeBall(types[i], true);
			else musicianBalls[i].SetOnMusicianTypeBall(types[i], false);
			// Names follow position and type, e.g. "1_String Ball".
			musicianBalls[i].name = (i + 1) + "_" + types[i] + " Ball";
			musicianBalls[i].onClicked = NotifyOnBall;
		}
		
		ballGrid.Reposition();
		
		gameObject.SetActive(true);
	}

	void CreateGenreTypeBalls()
	{
		barNameLabel.text = "musician genre".ToUpper();

		Genre[] types = new Genre[]
		{
			Genre.Rock,
			Genre.Country,
			Genre.Classic,
			Genre.Jazz,
		};

		genreBalls = new GUIGenreBallSortButton[types.Length];
		for (int i = 0 ; i < genreBalls.Length ; i++)
		{
			genreBalls[i] = FunctionBeta.CreatePrefab<GUIGenreBallSortButton>(genreBallPref, ballGrid.transform);
			if ((myGenreFlags & types[i]) != types[i])
			{
				genreBalls[i].SetOnGenreBall(types[i], true);
			}
			else
			{
				genreBalls[i].SetOnGenreBall(types[i], false);
			}
			genreBalls[i].name = (i + 1) + "_" + types[i] + " Ball";
			genreBalls[i].onClicked = NotifyOnBall;
		}
		
		ballGrid.Reposition();

		gameObject.SetActive(true);
	}
	
	//--------------------------------------------
	// Tween
	//--------------------------------------------
	void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			PlayWidgetMoveOnTween(true, OnStartFinished);
		}
		else
		{
			PlayWidgetMoveOnTween(false, OnCloseFinished);
		}
	}
	
	void PlayWidgetMoveOnTween(bool _isFadeIn, System.Action _callback = null)
	{
		// Clearing old callbacks keeps an interrupted fade from firing its finish event later.
		if (0 < widgetMoved.onFinished.Count) widgetMoved.onFinished.Clear();
		EventDelegate.Callback callback = delegate() 
		{
			if (null != _callback) _callback();
		};
		
		if (_isFadeIn)
		{
			// Fade-in runs from moveVal.start to moveVal.end with the in timing; fade-out swaps
			// the endpoints and uses the out timing.
			widgetMoved.enabled = true;
			widgetMoved.duration = moveVal.durationIn;
			widgetMoved.delay = moveVal.delayIn;
			widgetMoved.animationCurve = moveVal.curveIn;
			widgetMoved.from = moveVal.start;
			widgetMoved.to = moveVal.end;
			widgetMoved.ResetToBeginning();
		}
		else
		{
			widgetMoved.enabled = true;
			widgetMoved.duration = moveVal.durationOut;
			widgetMoved.delay = moveVal.delayOut;
			widgetMoved.animationCurve = moveVal.curveOut;
			widgetMoved.from = moveVal.end;
			widgetMoved.to = moveVal.start;
			widgetMoved.ResetToBeginning();
		}
		
		widgetMoved.AddOnFinished(callback);
	}
	
	//--------------------------------------------
	// Call System.Action
	//--------------------------------------------
	void OnStartFinished()
	{
		if (null != onStartFinished) onStartFinished();
	}
	
	void OnCloseFinished()
	{
		if (null != onCloseFinished) onCloseFinished();
	}
	
	public void NotifyOnBall(GUISortBallTypeButton _ball, bool _isDisabled)
	{
		// Blocks further clicks and plays the OK sound before the clicked ball's scale tween runs.
		AllowClick(false);
		
		GUIMainSound.Instance.OkPlaySound(true);

		_ball.PlayButtonScaleOnTween(()=>
		{
			string currTag = string.Empty;
			// Builds one character per ball, "0" for disabled and "1" for enabled. If all five are
			// disabled the string is "00000", and every ball is then re-enabled so the selection
			// never ends up empty.
			for (int j = 0; j < musicianBalls.Length; j ++)
			{
				if (musicianBalls[j].IsDisabled) currTag += "0";
				else currTag += "1";
			}
			
			if (currTag.Equals("00000"))
			{
				for (int j = 0; j < musicianBalls.Length; j ++)
				{
					musicianBalls[j].BallDisabled(false);
				}
			}
			// Clicks come back only after the tween and the check have both finished.
			AllowClick(true);
		});
	}

	public void NotifyOnBall(GUIGenreBallSortButton _ball, bool _isDisabled)
	{
		AllowClick(false);
		
		GUIMainSound.Instance.OkPlaySound(true);
		
		_ball.PlayButtonScaleOnTween(()=>
		                             {
			string currTag = string.Empty;
			for (int j = 0; j < genreBalls.Length ; j++)
			{
				if (genreBalls[j].IsDisabled) currTag += "0";
				else currTag += "1";
			}
			
			// The same rule applies to the four genre balls: "0000" means all were turned off, so
			// all are turned back on.
			if (currTag.Equals("0000"))
			{
				foreach (GUIGenreBallSortButton ball in genreBalls)
				{
					ball.OnBallDisabled(false);
				}
			}
			AllowClick(true);
		});
	}

	//--------------------------------------------
	// Properties
	//--------------------------------------------
	public MusicalInstrument FlagsOfMusician
	{
		get
		{
			// ORs together the type of each enabled ball, turns the result into its string form
			// and parses it back. Enum.Parse reads both name lists and plain numbers, so the value
			// comes back unchanged, e.g. with String and Wind enabled the result is String|Wind.
			MusicalInstrument flags = (MusicalInstrument)Enum.Parse(typeof(MusicalInstrument), GetMusicianFlags());
			return flags;
		}
	}

	public Genre FlagsOfGenre
	{
		get
		{
			Genre flags = (Genre)Enum.Parse(typeof(Genre), GetGenreFlags());
			return flags;
		}
	}

	//--------------------------------------------
	// Private Methods
	//--------------------------------------------
	string GetMusicianFlags()
	{
		// Starts from zero, so with no ball enabled the result is the zero value; musicianBalls
		// must already have been built by CreatPanel.
		MusicalInstrument flags = (MusicalInstrument)0;
		foreach (GUISortBallTypeButton ball in musicianBalls)
		{
			if (!ball.IsDisabled) flags |= ball.MyType;
		}
		return flags.ToString();
	}

	string GetGenreFlags()
	{
		// Starts from Genre.None and needs genreBalls to have been built by CreatPanel(Genre)
		// first.
		Genre flags = Genre.None;
		foreach (GUIGenreBallSortButton ball in genreBalls)
		{
			if (!ball.IsDisabled) flags |= ball.MyType;
		}
		return flags.ToString();
	}
}
