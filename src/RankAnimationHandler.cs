using System;
using System.Collections;
using UnityEngine;

// The rank-up celebration at the end of a won match: confetti, the new rank, and an event when
// it is over.
public class RankAnimationHandler : MonoBehaviour
{
    public static event Action RankAnimationEnded = delegate {};

    public ParticleSystem confetti;
    public RankIcon newRankIcon;
    public float animationSeconds = 3f;

    public void PlayConfetti()
    {
        newRankIcon.SetRank( Player.rankLocal );
        confetti.Play();
        StopAllCoroutines();
        StartCoroutine( EndAfterAnimation() );
    }

    IEnumerator EndAfterAnimation()
    {
        yield return new WaitForSeconds( animationSeconds );
        RankAnimationEnded();
    }
}
