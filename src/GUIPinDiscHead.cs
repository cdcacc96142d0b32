/*
 * Rocks a transform on its z axis on a timed cycle. Update accumulates speed-scaled time, tilts
 * toward rotatePoint whenever the whole seconds elapsed are a multiple of alertTime, and eases
 * back to zero rotation otherwise.
 */
using UnityEngine;

public class GUIPinDiscHead : MonoBehaviour {

    private bool isPlaying;
    private float startTime;
    private float passedTime;
    private int totalRatioTime;

    public float speed = 1.0f;
    public float rotatePoint = -50.0f;
    public int alertTime = 9;

    private void Start () {
        Play();
    }

    private void Update () {
        if (isPlaying == true) {
            // Holds the per-frame step, which is also used as the Lerp factor, so a higher speed
            // both advances the cycle and turns faster.
            startTime = Time.deltaTime * speed;
            passedTime += startTime;
            totalRatioTime = Mathf.FloorToInt(passedTime);

            // With alertTime 9 and speed 1, it tilts during seconds 0–1, 9–10, 18–19 and so on,
            // including immediately after Start.
            if (totalRatioTime % alertTime == 0) {
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0.0f, 0.0f, rotatePoint)), startTime);
            } else {
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(Vector3.zero), startTime);
            }
        }
    }

    public void Play () {
        isPlaying = true;
    }

    public void Stop () {
        isPlaying = false;
    }
}
