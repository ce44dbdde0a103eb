/*
 * Turns on the button's particle emission while a match or invite waits to be accepted, or briefly
 * on demand. Enables and disables are counted, so overlapping sources keep it on until the last
 * one ends. Each enable also plays the game-found sound.
 */
using UnityEngine;

public class MultiplayerButtonHighlight : MonoBehaviour {
  ParticleSystem particles;
  int effectEnabledCount = 0;

  void Start() {
    particles = GetComponent<ParticleSystem>();
    Multiplayer.instance.onWaitingToAcceptMatchOrInvite += matchUuid => EnableParticleEffect();
    Multiplayer.instance.onNoLongerWaitingForBothToAcceptMatch += DisableParticleEffect;
    var emission = particles.emission;
    emission.enabled = false;
  }

  public void HighlightForAMoment() {
    EnableParticleEffect();
    // After three times the particle duration in real time, this disables again whether the delay
    // succeeds or fails, balancing the enable above.
    Ralbevel.CoroutineTask.RealTimeDelay(particles.main.duration * 3).WhenSucceededOrFailed(() => DisableParticleEffect());
  }

  void EnableParticleEffect() {
    AudioManager.instance.PlayMultiplayerGameFound();
    if (effectEnabledCount == 0) {
      var emission = particles.emission;
      emission.enabled = true;
    }

    effectEnabledCount++;
  }

  void DisableParticleEffect() {
    if (effectEnabledCount == 0) {
      Debug.LogError("MultiplayerButton particle effect disabled more times than it was enabled");
      return;
    }

    effectEnabledCount--;

    if (effectEnabledCount == 0) {
      var emission = particles.emission;
      emission.enabled = false;
    }
  }
}
