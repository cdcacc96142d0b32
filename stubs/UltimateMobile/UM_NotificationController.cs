// Stand-in for Ultimate Mobile's UM_NotificationController (plain stand-in): nothing is scheduled on a
// device; each scheduled notification only gets a new id.

public class UM_NotificationController : SA_Singleton<UM_NotificationController>
{
    private int lastId;

    public int ScheduleLocalNotification(string title, string msg, int seconds)
    {
        return ++lastId;
    }

    public void CancelLocalNotification(int id)
    {
    }

    public void CancelAllLocalNotifications()
    {
    }
}
