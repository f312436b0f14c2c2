/*
 * Keeps three inspector-assigned pools of preallocated effect objects and reuses them by taking
 * the first inactive entry rather than instantiating new ones. An entry's active state marks it as
 * in use. Boom particles stay active until ResetBoomParticles is called. Moved particles
 * deactivate themselves on a timer, and match effects are returned for the caller to use.
 */
using UnityEngine;
using DG.Tweening;

namespace net.priririx.words
{
    public class GameParticles : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] boomParticles;
        [SerializeField]
        private MatchEffectController[] matchEffects;
        [SerializeField]
        private GameObject[] movedParticles;
        
        public void ResetBoomParticles()
        {
            for (int i = 0; i < boomParticles.Length; i++)
            {
                boomParticles[i].SetActive(false);
            }
        }

        /// <summary>
        /// When every boom particle is already active, the loop finds no free entry and the burst
        /// is silently dropped.
        /// </summary>
        public void ShowBoomParticle(Vector2 position, Color32 color)
        {
            ParticleSystem ps = null;
            for (int i = 0; i < boomParticles.Length; i++)
            {
                if (boomParticles[i].activeSelf == false)
                {
                    boomParticles[i].SetActive(true);
                    boomParticles[i].transform.position = position;
                    ps = boomParticles[i].GetComponent<ParticleSystem>();

                    ps.startColor = color;
                    ps.Play();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null when all match effects are active.
        /// </summary>
        public MatchEffectController GetNotActiveMatchEffect()
        {
            MatchEffectController matchEffect = null;

            for (int i = 0; i < matchEffects.Length; i++)
            {
                if(matchEffects[i].gameObject.activeSelf == false)
                {
                    matchEffect = matchEffects[i];
                    break;
                }
            }

            return matchEffect;
        }

        public void ShowMovedParticle(float duration, Vector2 startPosition, Vector2 targetPosition, Color32 color, _SimpleDelegate onCompleted = null)
        {
            GameObject obj = GetNotActiveMovedParticles();
            if (obj == null)
                return;

            obj.transform.position = startPosition;
            ParticleSystem ps = obj.GetComponent<ParticleSystem>();

            ps.startColor = color;
            obj.SetActive(true);

            // Deactivation waits 1.5 seconds past the end of the move so that particles stopped on
            // arrival can fade out; until then the object stays out of the pool. Example: a
            // duration of 0.5 frees the object after 2 seconds.
            DOVirtual.DelayedCall(duration + 1.5f, delegate { obj.SetActive(false); });
            // The linear ease keeps the speed constant. onCompleted fires on arrival, before the
            // delayed deactivation runs.
            obj.transform.DOMove(targetPosition, duration).SetEase(Ease.Linear).OnComplete(delegate {
                ps.Stop();
                if (onCompleted != null)
                    onCompleted();
            });
        }

        public GameObject GetNotActiveMovedParticles()
        {
            GameObject obj = null;

            for (int i = 0; i < movedParticles.Length; i++)
            {
                if (movedParticles[i].activeSelf == false)
                {
                    obj = movedParticles[i];
                    break;
                }
            }

            return obj;
        }
    }
}
