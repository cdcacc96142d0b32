/// <summary>
/// Payment channels: the two app stores, a third provider, and an editor test value.
/// </summary>
public enum PaymentPlatform
{
	APPLE_APP_STORE,
	GOOGLE_PLAY_STORE,
	FORTUMO,
	EDTIOR_TEST
}
