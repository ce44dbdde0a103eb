using System;
using UnityEngine;

// The rank-up celebration at the end of a won match: confetti, the new rank, and an event when
// it has been on screen for its length.
public class RankAnimationHandler : MonoBehaviour
{
    public static event Action RankAnimationEnded = delegate {};

    public ParticleSystem confetti;
    public RankIcon newRankIcon;
    public float animationSeconds = 3f;

    private bool playing;
    private float secondsShown;

    public void PlayConfetti()
    {
        newRankIcon.SetRank( Player.rankLocal );
        confetti.Play();
        playing = true;
        secondsShown = 0f;
    }

    void Update()
    {
        if( !playing )
        {
            return;
        }
        secondsShown += Time.deltaTime;
        if( secondsShown >= animationSeconds )
        {
            playing = false;
            RankAnimationEnded();
        }
    }
}
