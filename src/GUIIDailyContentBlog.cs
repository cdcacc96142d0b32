/// <summary>
/// Lets daily content show or close its gold bar.
/// </summary>
public interface GUIIDailyContentBlog
{
    void ShowGoldBar();
    void CloseGoldBar();
}
