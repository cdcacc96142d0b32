/// <summary>
/// Image formats, PNG or JPEG, for loading from the iOS gallery.
/// </summary>
public enum IOSGalleryLoadImageFormat
{
	PNG,
	JPEG
}
