/*
 * Turns a list of typed config parameters into a name-to-value dictionary that skills and buffs
 * read with TryGet, and that the description formatter uses to fill named placeholders. Create
 * converts each parameter's text according to its declared type and drops values that fail to
 * parse. SpinResult records one spin reward and tracks which kind was set last.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class SkillContext
{
    /// <summary>
    /// Keys are parameter names. Values are boxed bool, float, int or string as Create stored them,
    /// or whatever was later set through the indexer.
    /// </summary>
    Dictionary<string, object> context;
    SortedList<int, object> stoneLevelContext;

    private SkillContext() {

    }

    /// <summary>
    /// Copies the entries into a new dictionary, so changes to the returned dictionary do not reach
    /// the context.
    /// </summary>
    public Dictionary<string, object> ToDict() {
        return new Dictionary<string, object>(context);
    }

    /// <summary>
    /// The getter throws KeyNotFoundException for a missing name; the setter adds or replaces the
    /// value.
    /// </summary>
    public object this[string key] {
        get {
            return context[key];
        }
        set {
            context[key] = value;
        }
    }

    /// <summary>
    /// Returns true only when the stored value is already a T, or T is an enum and the value is a
    /// string to parse. On false, value is default(T), e.g. 0 for float. No numeric conversion is
    /// made, so a float stored under the key fails TryGet&lt;int&gt;.
    /// </summary>
    public bool TryGet<T>(string key, out T value) {
        value = default(T);
        if (context.ContainsKey(key)) {
            if (context[key] is T || (typeof(T).IsEnum && context[key] is string)) {
                if (!typeof(T).IsEnum) {
                    value = (T)context[key];
                }
                else {
                    value = EnumHelper.Parse<T>((string)context[key]);
                }
                return true;
            }
        }
        return false;
    }



    /// <summary>
    /// Unknown parameter types are logged and skipped.
    /// </summary>
    public static SkillContext Create(List<ConfigParameter> parameters) {

        Dictionary<string, object> dict = new Dictionary<string, object>(parameters.Count);
        // Float and String entries overwrite an earlier value of the same name after a warning.
        // Boolean and Integer use Add, which throws ArgumentException on a repeated name.
        foreach (ConfigParameter parameter in parameters) {
            switch (parameter.type) {
                // bool.TryParse accepts "true" or "false" in any case; failing that, "0" and "1"
                // map to false and true, and any other text is dropped without a log.
                case ConfigParameterType.Boolean: {
                        bool value;
                        if (!bool.TryParse((string)parameter.value, out value)) {
                            if (parameter.value.Equals("0") || parameter.value.Equals("1")) {
                                dict.Add(parameter.name, parameter.value.Equals("1"));
                            }
                        }
                        else {
                            dict.Add(parameter.name, value);
                        }
                        break;
                    }
                // Text that does not parse as a float is dropped without a warning, as is bad
                // integer text below.
                case ConfigParameterType.Float: {
                        float value;
                        if (float.TryParse(parameter.value, out value)) {
                            if (dict.ContainsKey(parameter.name)) {
                                Debug.LogWarning("Duplicate parameter:" + parameter.name);
                            }
                            dict[parameter.name] = value;
                        }
                        break;
                    }
                case ConfigParameterType.Integer: {
                        int value;
                        if (int.TryParse(parameter.value, out value)) {
                            dict.Add(parameter.name, value);
                        }
                        break;
                    }
                case ConfigParameterType.String: {
                        if (dict.ContainsKey(parameter.name)) {
                            Debug.LogWarning("Duplicate parameter:" + parameter.name);
                        }
                        dict[parameter.name] = (string)parameter.value;
                        break;
                    }
                default:
                    Debug.LogWarning("unknown parameter type:" + parameter.type);
                    break;
            }
        }
        return new SkillContext() { context = dict };
    }

    public static void LogParameterMissing(string name) {
        Debug.LogError(string.Format("{0} parameter is missing", name));
    }
}

public static class SkillDescriptionFormatter
{
    /// <summary>
    /// For a null or empty template it logs an error and returns null. Otherwise placeholders are
    /// filled by name from the parsed parameters, so a parameter that failed to parse has no entry
    /// in that dictionary.
    /// </summary>
    public static string Parse(string template, List<ConfigParameter> parameters) {
        if (string.IsNullOrEmpty(template)) {
            Debug.LogError("description is empty");
            return null;
        }
        SkillContext context = SkillContext.Create(parameters);
        string description = template.FormatNamed(context.ToDict());
        return description;
    }
}

/// <summary>
/// Each setter stores its value and switches Type to that kind, so Type reports the last property
/// set, or CHIP when none was. Setting one property does not clear the others.
/// </summary>
public class SpinResult
{
    public enum ItemType {
        [System.ObsoleteAttribute("use GiftBox instead")]
        STAMINA,
        [System.ObsoleteAttribute("use GiftBox instead")]
        LEADERBOARD_STAMINA,
        CHIP,
        ITEM,
        DIAMOND,
        PHANTOM_KEY,
        COIN,
        BATON,
        CHARACTER,
        GiftBox,
    }
    ItemType type = ItemType.CHIP;

    public SpinResult() {
    }

    int _coins;
    int _diamonds;
    int _chips;
    bool _stamina;
    bool _leaderBoardStamina;
    ItemGroup _item;
    PhantomKey _phantomKey;
    GiftBox _giftBox;
    Baton _baton;
    Character _character;

    public Character character {
        get {
            return _character;
        }
        set {
            this._character = value;
            this.type = ItemType.CHARACTER;
        }
    }

    public Baton baton {
        get {
            return _baton;
        }
        set {
            this._baton = value;
            this.type = ItemType.BATON;
        }
    }

    public GiftBox giftBox {
        get {
            return _giftBox;
        }
        set {
            this._giftBox = value;
            this.type = ItemType.GiftBox;
        }
    }

    public int coins {
        get {
            return _coins;
        }
        set {
            this._coins = value;
            this.type = ItemType.COIN;
        }
    }

    public int diamonds {
        get {
            return _diamonds;
        }
        set {
            this._diamonds = value;
            this.type = ItemType.DIAMOND;
        }
    }

    public int chips {
        get {
            return _chips;
        }
        set {
            this._chips = value;
            this.type = ItemType.CHIP;
        }
    }

    public ItemGroup item {
        get {
            return _item;
        }
        set {
            this._item = value;
            this.type = ItemType.ITEM;
        }
    }

    public PhantomKey phantomKey {
        get {
            return _phantomKey;
        }
        set {
            this._phantomKey = value;
            this.type = ItemType.PHANTOM_KEY;
        }
    }

    public ItemType Type {
        get {
            return type;
        }
    }
}
