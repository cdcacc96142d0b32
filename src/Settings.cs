/// <summary>
/// The battle's pause button. A click pauses the game and shows the game menu, or, while paused,
/// hides the menu and resumes; clicks do nothing while pauseAllowed is false.
/// </summary>
public class Settings : Singleton<Settings>
{
    public bool pauseAllowed = true;

    public void OnClicked()
    {
        if (!pauseAllowed)
        {
            return;
        }
        if (TimeManager.Pause)
        {
            // The menu may already be hidden, e.g. behind a phantom key info panel.
            if (GameMenu.IsVisible)
            {
                GameMenu.Hide();
            }
            TimeManager.Pause = false;
        }
        else
        {
            TimeManager.Pause = true;
            GameMenu.Show();
        }
    }
}
