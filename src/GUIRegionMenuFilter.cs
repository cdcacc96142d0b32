/// <summary>
/// Pairs a menu entry value with its button type so the event list can be built in one pass. The
/// chapter subtype wraps an EventDetails as Chapter and the stage subtype an EventStage as Stage;
/// the protected constructor allows only subtypes.
/// </summary>
public class GUIRegionMenuFilter
{
    GUIRegionMainPanel.ButtonType buttonType;
    object mValue;

    protected GUIRegionMenuFilter (GUIRegionMainPanel.ButtonType _buttonType, object _value)
    {
        buttonType = _buttonType;
        mValue = _value;
    }

    public GUIRegionMainPanel.ButtonType ButtonType {
        get {
            return buttonType;
        }
    }

    public object Value {
        get {
            return mValue;
        }
    }
}

public class GUIRegionChapterMenuFilter : GUIRegionMenuFilter
{
    public GUIRegionChapterMenuFilter (EventDetails _chapter) : base(GUIRegionMainPanel.ButtonType.Chapter, _chapter){}
}

public class GUIRegionStageMenuFilter : GUIRegionMenuFilter
{
    public GUIRegionStageMenuFilter (EventStage _stage) : base (GUIRegionMainPanel.ButtonType.Stage, _stage) {}
}
