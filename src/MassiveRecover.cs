/*
 * While the player is playing, this object is moved every frame to the trail position from
 * PlayerHealth. Once play stops, it deactivates itself after poolDelayed seconds. OnEnable clears
 * the finished flag, so a re-enabled object follows and deactivates again.
 */
using System.Collections;
using UnityEngine;

public class MassiveRecover : BaseMonoBehaviour {
    /// <summary>
    /// 플레이가 끝나고 몇 초 뒤에 Disable시킬지 결정하는 값(단위: 초)
    /// </summary>
    public float poolDelayed;

    private PlayerHealth playerHealth;

    private Transform trans;

    private bool isFinished;

    private void Start() {
        playerHealth = Singleton<PlayerHealth>.Instance;
        trans = transform;
    }

    private void OnEnable() {
        isFinished = false;
    }

    private void Update() {
        if (playerHealth.IsPlaying) {
            trans.position = playerHealth.GetTrailPosition();
        } else {
            // Without this guard a new delayed-deactivation coroutine would start on every frame
            // after play stops.
            if (!isFinished) {
                isFinished = true;
                StartCoroutine(PoolDelayed());
            }
        }
    }

    private IEnumerator PoolDelayed() {
        yield return StartCoroutine(TimeManager.WaitForSeconds(poolDelayed));
        gameObject.SetActive(false);
    }
}
