/// <summary>
/// Where an image is picked from: the library, an album or the camera.
/// </summary>
public enum ISN_ImageSource
{
	Library,
	Album,
	Camera
}
