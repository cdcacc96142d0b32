/// <summary>
/// Social actions: status and story posts, image upload, contacts and feed.
/// </summary>
public enum ISN_SoomlaAction
{
	UPDATE_STATUS,
	UPDATE_STORY,
	UPLOAD_IMAGE,
	GET_CONTACTS,
	GET_FEED
}
