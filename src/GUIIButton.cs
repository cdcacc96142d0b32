/// <summary>
/// Defines a button that can be selected and locked, with paired select and lock calls and two
/// state queries.
/// </summary>
public interface GUIIButton 
{
    void Select();
    void CancelSelected();

    void Lock();
    void UnLocked();

    bool IsLocked { get; }
    bool IsOnSelecting { get; }
}
