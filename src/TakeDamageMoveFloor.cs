/*
 * Floor that jolts when the player takes damage or dies and switches to a golden sprite at maximum
 * fever. The sprite shown at Start is kept as the normal floor, and every fever decrease restores
 * it. On Data_Initialized the floor turns golden straight away if the stored fever step is already
 * at the maximum.
 */
using UnityEngine;

public class TakeDamageMoveFloor : BaseMonoBehaviour, IEventListener {
    public Sprite goldenFloor;
    private Sprite normalFloor;
    private GameObject fever5FloorLight;
    private TweenPosition tweenPosition;
    private RepeatSprite repeatSprite;

    void Start() {
        this.tweenPosition = this.gameObject.GetComponent<TweenPosition>();
        this.repeatSprite = this.gameObject.GetComponent<RepeatSprite>();
        this.normalFloor = this.repeatSprite.Sprite;
        EventManager.instance.AddListener(this, Events.Player_Death);
        EventManager.instance.AddListener(this, Events.Player_TakeDamage);
        EventManager.instance.AddListener(this, Events.Fever_Increased);
        EventManager.instance.AddListener(this, Events.Fever_Decreased);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt) {
        Events e = EnumHelper.Parse<Events>(evt.GetName());
        switch (e) {
            case Events.Player_TakeDamage:
            case Events.Player_Death:
            // Plays the move forward and snaps back to the start when it finishes, so the next hit
            // replays from the beginning.
            tweenPosition.PlayForward();
            tweenPosition.SetOnFinished(delegate {
                this.tweenPosition.ResetToBeginning();
            });
            break;
            case Events.Fever_Increased:
            int increasedToStep = (int)evt.GetData();
            // Only reaching MAX_FEVER_STEP changes the floor; an increase to any lower step leaves
            // it as it is.
            if (increasedToStep == GameData.MAX_FEVER_STEP) {
                this.repeatSprite.Sprite = goldenFloor;
            }
            break;
            case Events.Fever_Decreased:
            // Any decrease restores the normal sprite, even when the floor was not golden.
            this.repeatSprite.Sprite = normalFloor;
            break;
            case Events.Data_Initialized:
            if (DataInitializer.Instance.GameContext.GameData.FeverStep == GameData.MAX_FEVER_STEP) {
                this.repeatSprite.Sprite = goldenFloor;
            }
            break;
        }
        return false;
    }
}
