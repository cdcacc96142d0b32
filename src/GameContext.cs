/*
 * Holds shared game state, namely treasures, game, player and enemy data, and the items that will
 * drop. It also keeps a string-keyed store of arbitrary values that can be saved to a file.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

public interface GameContext {
    #region Public Properties
    int Treasures { get; set; }
    GameData GameData { get; set; }
    PlayerData PlayerData { get; set; }
    EnemyData EnemyData { get; set; }
    List<WillDropItem> WillDropItems { get; set; }
    #endregion

    void SetValue(string key, object value);
    bool Remove(string key);
    /// <summary>
    /// The Optional attribute lets callers omit defaultValue, in which case the compiler passes
    /// default(T).
    /// </summary>
    T GetValue<T>(string key, [Optional] T defaultValue);
    bool ContainsKey(string key);
    bool TryGetValue<T>(string key, out T value);
    void SaveToFile(string filename);
}
