/*
 * Projects a Bounds' front-to-back midplane onto a camera's screen as a Rect.
 */
using UnityEngine;

public static class BoundsExtensions {

	public static Rect ToScreenSpace(this Bounds bounds, Camera camera) {
		Vector3 min = camera.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, bounds.center.z));
		Vector3 max = camera.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, bounds.center.z));
		// Subtracting from the pixelRect height flips y to a top-down origin; the height is min.y
		// - max.y because the upper corner projects higher on screen.
		return new Rect(min.x, camera.pixelRect.height - min.y, max.x - min.x, min.y - max.y);
	}
}
