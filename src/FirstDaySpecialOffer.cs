/*
 * Tracks a one-time purchase offer that stays open for the first 86400 seconds (one day) after the
 * first game launch. Start loads the first-launch timestamp and a persisted purchased flag, then
 * starts a coroutine that measures elapsed time every second and raises events for the timer and
 * for availability changes. Buy grants the rewards once and persists the flag, which also stops
 * the coroutine's updates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace net.priririx.words
{
    public class FirstDaySpecialOffer : MonoBehaviour
    {
        public event _SimpleDelegate<bool> OnFirstDayOfferAvailable;

        /// <summary>
        /// Carries the seconds elapsed since first launch, not the time remaining; the value can
        /// exceed the lifetime, because the event keeps firing every second until the offer is
        /// bought.
        /// </summary>
        public event _SimpleDelegate<double> OnFirstDayOfferTimer;

        public event _SimpleDelegate<bool> OnBuyFirstDayOffer;

        public const double FirstDaySpecialOfferLifetime = 86400f;

        private const string IS_BUY_FIRST_DAY_OFFER = "IS_BUY_FIRST_DAY_OFFER_1";

        private bool isFirstDayOfferAvailable;

        public bool IsFirstDayOfferAvailable
        {
            // The availability flag is cached by the coroutine, so this reads false until the
            // first tick, one second after Start.
            get { return isFirstDayOfferAvailable && !isAlreadyBuyFirstDayOffer; }
        }

        private bool isAlreadyBuyFirstDayOffer;

        public bool IsAlreadyBuyFirstDayOffer
        {
            get { return isAlreadyBuyFirstDayOffer; }
        }

        private double firstLaunchTime;

        private void Start()
        {
            firstLaunchTime = ResourceManager.Instance.FirstLaunchGame;
            isAlreadyBuyFirstDayOffer = PlayerPrefs.GetInt(IS_BUY_FIRST_DAY_OFFER, 0) == 1 ? true : false;
            StartCoroutine(UpdateSpecialOffer());
        }

        private IEnumerator UpdateSpecialOffer()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                if (!isAlreadyBuyFirstDayOffer)
                {
                    double currTime = Helpers.GetCurrentUnixTimestamp();
                    double diffTime = currTime - firstLaunchTime;
                    bool isAvailable = diffTime <= FirstDaySpecialOfferLifetime;

                    if (OnFirstDayOfferTimer != null)
                        OnFirstDayOfferTimer(diffTime);

                    // Fires only when the value changes from the cached one, which starts false:
                    // an offer that is still open fires true on the first tick, while one that has
                    // already expired never fires at all.
                    if (OnFirstDayOfferAvailable != null && isFirstDayOfferAvailable != isAvailable)
                        OnFirstDayOfferAvailable(isAvailable);

                    isFirstDayOfferAvailable = isAvailable;
                }
            }
        }

        public double GetFirstDaySpecialOfferDiffTime()
        {
            double currTime = Helpers.GetCurrentUnixTimestamp();
            return currTime - firstLaunchTime;
        }

        public void Buy()
        {
            if (!isAlreadyBuyFirstDayOffer)
            {
                ResourceManager.Instance.TotalMoney += 1200;
                ResourceManager.Instance.Energy.BuyEnergyAmulet();
                Analytics.AddTotalMoney(1200, "money_pack", "money");

                // Setting the flag stops the coroutine's per-second work and makes later Buy calls
                // do nothing, so the rewards above are granted at most once.
                isAlreadyBuyFirstDayOffer = true;
                PlayerPrefs.SetInt(IS_BUY_FIRST_DAY_OFFER, isAlreadyBuyFirstDayOffer ? 1 : 0);
                if (OnBuyFirstDayOffer != null)
                    OnBuyFirstDayOffer(true);
            }
        }
    }
}
