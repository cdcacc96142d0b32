// Stand-in for Mobile Native Pop Ups' MobileNativeRateUs (plain stand-in, no native dialog): with no dialog to
// show, Start answers REMIND, so the player is asked again later; it never answers RATED.
using System;

public class MobileNativeRateUs
{
    public event Action<MNDialogResult> OnComplete;

    public MobileNativeRateUs(string title, string message)
    {
    }

    public void SetAppleId(string appleId)
    {
    }

    public void SetAndroidAppUrl(string url)
    {
    }

    public void Start()
    {
        if (OnComplete != null)
        {
            OnComplete(MNDialogResult.REMIND);
        }
    }
}
