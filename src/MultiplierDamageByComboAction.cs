/*
 * Adds a combo-based bonus to attack damage. On each event it receives, it hooks a filter into the
 * player's AttackPowerFilters, and that filter raises damage by combo/100 plus an extra percent.
 * After deserialization it listens for Data_Initialized.
 */
using UnityEngine;

[SerializeAll]
public class MultiplierDamageByComboAction : IDeserialized, IEventListener
{
    private string stateKey;
    private float extraPercent;

    protected MultiplierDamageByComboAction()
    {
    }

    public MultiplierDamageByComboAction(string _stateKey, float _extraPercent = 0)
    {
        stateKey = _stateKey;
        extraPercent = _extraPercent;
    }

    public float ExtraPercent
    {
        get { return extraPercent; }
        set { extraPercent = value; }
    }

    public bool HandleEvent(IEvent evt)
    {
        Singleton<DataInitializer>.Instance.GameContext.PlayerData.AttackPowerFilters += ComboAttackPower;
        return false;
    }

    private void ComboAttackPower(ref int _damage)
    {
        var gameContext = Singleton<DataInitializer>.Instance.GameContext;
        Debug.Log("Combo Action by Combo :" + gameContext.GameData.Combo + " Damage :" + _damage + " ExtraPercent :" + extraPercent);
        // Example: combo 50, extraPercent 0.1 and damage 200 give 200 + floor(200 × 0.6) = 320.
        // Combo 0 with extraPercent 0 leaves damage unchanged.
        var combo = gameContext.GameData.Combo / 100f;
        _damage += Mathf.FloorToInt(_damage*(combo + extraPercent));
        Debug.Log("Combo Action res Combo :" + gameContext.GameData.Combo + " Damage :" + _damage + " ComboPercent :" + combo.ToString("F2") + " Result Percent :" + (combo + extraPercent));
    }

    public void Deserialized()
    {
        Debug.Log("Deserialized Active MultiplierDamageByComboAction StateKey : "+stateKey + " ExtraPercent : "+ extraPercent);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }
}
