using UnityEngine;
// 功能描述：滑动手势检测
public class SwipeGestureDetector : Singleton<SwipeGestureDetector>
{
    public class SwipeGesture
    {
        public float angle;
        public SwipeType type;
    }

    // Determine what changes are considered to be swipe gesture - 0 means very sensitive, 1 means more drastic
    // change is required to register swipe
    public float minSwipeDistance = 0.1f;

    // Distance is made dependant on screen diagonal size to make sure the resulting behavior is resolution independant
    float screenDiagonalSize;

    /// <summary>
    /// Threshold in pixels, fixed in Start; e.g. 0.1 on a 1080x1920 screen gives about 0.1 * 2203 =
    /// 220 pixels. Screen size changes after Start are ignored.
    /// </summary>
    float minSwipeDistancePixels;

    void Start()
    {
        screenDiagonalSize = Mathf.Sqrt((float)((Screen.width * Screen.width) + (Screen.height * Screen.height)));
        minSwipeDistancePixels = minSwipeDistance * screenDiagonalSize;
    }

    bool touchStarted;

    Vector2 startPos;

    /// <summary>
    /// Poll once per frame. Only the first touch is tracked, and a gesture is reported only on the
    /// frame that touch ends after a Began was seen.
    /// </summary>
    public bool TryGetSwipeGesture(out SwipeGesture swipeGesture)
    {
        swipeGesture = null;

        // If no touch on screen we don’t need to bother
        if (Input.touchCount == 0)
            return false;

        Touch touch = Input.touches[0];
        switch (touch.phase)
        {
            case TouchPhase.Began:
                touchStarted = true;
                // Start position is taken only once, at Began; intermediate moves are ignored and
                // only start and end points matter.
                startPos = touch.position;
                break;
            case TouchPhase.Moved:
            case TouchPhase.Stationary:
                break;
            case TouchPhase.Ended:
                if (touchStarted)
                {
                    touchStarted = false;
                    // Touch ended now is the right time to test for swipe
                    swipeGesture = TestForSwipeGesture(startPos, touch.position);
                }
                break;
            case TouchPhase.Canceled:
                touchStarted = false;
                break;
        }

        return swipeGesture != null;
    }
    /// <summary>
    /// Classifies an arbitrary pair of points, bypassing touch tracking.
    /// </summary>
    public bool TryGetSwipeGesture(Vector2 startPosition, Vector2 endPosition, out SwipeGesture swipeGesture)
    {
        swipeGesture = TestForSwipeGesture(startPosition, endPosition);

        if (swipeGesture == null)
            return false;
        return true;
    }

    SwipeGesture TestForSwipeGesture(Vector2 startPosition, Vector2 endPosition)
    {
        // Only accept a swipe with an intentful length 
        if (Vector2.Distance(endPosition, startPosition) > minSwipeDistancePixels)
        {
            float y = endPosition.y - startPosition.y;
            float x = endPosition.x - startPosition.x;
            // Arguments are swapped (x, y), so the angle is measured clockwise from straight up:
            // up = 0, right = 90, down = 180, left = -90.
            float angle = Mathf.Rad2Deg * Mathf.Atan2(x, y);
            // Shifts by 45 degrees and wraps into [0, 360) so each direction owns a 90-degree
            // sector centred on its axis; e.g. right 90 becomes 45, left -90 becomes 225, up 0
            // becomes 315.
            angle = (360 + angle - 45) % 360;

            SwipeGesture swipeDetection = new SwipeGesture();
            // better option is (unintuitively) to compare against angle thresholds 
            if (angle < 90)
            {
                swipeDetection.type = SwipeType.Right;
                swipeDetection.angle = angle;

            }
            else if (angle < 180)
            {
                swipeDetection.type = SwipeType.Down;
                swipeDetection.angle = angle;
            }
            else if (angle < 270)
            {
                swipeDetection.type = SwipeType.Left;
                swipeDetection.angle = angle;
            }
            else
            {
                swipeDetection.type = SwipeType.Up;
                swipeDetection.angle = angle;
            }

            return swipeDetection;
        }

        return null;
    }

    public enum SwipeType
    {
        Right, Down, Left, Up
    }
}
