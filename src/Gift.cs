/*
 * Runs a repeating gift with a 72000-second (20-hour) cooldown and persists the last claim time in
 * PlayerPrefs as a string. Start loads that time and starts a one-second coroutine. While the
 * cooldown runs, the coroutine raises a tick event each second, and it raises OnOpenGift once the
 * cooldown ends. GenerationGift restarts and saves the cooldown, then draws a random reward from
 * the serialized list and applies it through ResourceManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace net.priririx.words
{
    public class Gift : MonoBehaviour
    {
        public event _SimpleDelegate<bool> OnOpenGift;

        public event _SimpleDelegate OnChangeGiftTimer;

        public event _SimpleDelegate<GiftElement> OnGetGift;

        private const string LAST_GET_GIFT = "LAST_GET_GIFT";
        private const int intervalSaveTime = 60;
        private const double fullRestoreTime = 72000;

        public string CurrTimeFormat
        {
            get
            {
                double diff = fullRestoreTime - (Helpers.GetCurrentUnixTimestamp() - lastGetGift);
                // Once the cooldown has passed the difference goes negative, so it is clamped to
                // show zero remaining.
                if (diff < 0)
                    diff = 0;

                return Helpers.FormatTimeWithHours(diff);
            }
        }

        public bool IsGiftAvailable
        {
            get { return lastGetGift + fullRestoreTime <= Helpers.GetCurrentUnixTimestamp(); }
        }

        public System.DateTime RestoreTimeGift
        {
            get { return Helpers.UnixTimeStampToDateTime(lastGetGift + fullRestoreTime); }
        }

        private bool timerEnable;

        [SerializeField]
        private GiftElement[] giftElements;

        double lastGetGift = -1;

        private void Start()
        {
            InitGift();
            StartCoroutine(UpdateGiftTime());
        }

        private void InitGift()
        {
            // The default lies 10000 seconds before the cooldown window, so the gift is ready on a
            // first launch. Example: at time 1,000,000 the default is 918,000, and 918,000 +
            // 72,000 = 990,000, which is <= 1,000,000.
            lastGetGift = System.Convert.ToDouble(PlayerPrefs.GetString(LAST_GET_GIFT, (Helpers.GetCurrentUnixTimestamp() - fullRestoreTime - 10000).ToString()));

            // When the gift is already ready at start, timerEnable stays false, so the coroutine
            // raises no OnOpenGift for it.
            if (IsGiftAvailable)
                timerEnable = false;
            else
                timerEnable = true;
        }

        private IEnumerator UpdateGiftTime()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                if (timerEnable)
                {
                    double currTime = Helpers.GetCurrentUnixTimestamp();
                    if (lastGetGift + fullRestoreTime > currTime)
                    {
                        if (OnChangeGiftTimer != null)
                            OnChangeGiftTimer();
                    }
                    else
                    {
                        // Disabling the timer before raising the event makes OnOpenGift fire only
                        // once per cooldown.
                        timerEnable = false;
                        if (OnOpenGift != null)
                            OnOpenGift(true);
                    }
                }
            }
        }

        public void GenerationGift()
        {
            timerEnable = true;
            lastGetGift = Helpers.GetCurrentUnixTimestamp();
            PlayerPrefs.SetString(LAST_GET_GIFT, lastGetGift.ToString());
            PlayerPrefs.Save();

            // Random.Range with int bounds excludes the upper bound, so each decrement removes one
            // more entry from the end of the list from the draw. Example: with five elements,
            // fewer than six open words and the top-letter booster not open, maxGift is 3 and the
            // draw picks index 0 to 2.
            int maxGift = giftElements.Length;
            int countAllWords = ResourceManager.Instance.LevelManager.GetCountAllOpenWords();

            if (countAllWords < 6)
                --maxGift;

            if (!ResourceManager.Instance.BCastTopLetter.IsOpen())
                --maxGift;

            GiftElement gift = giftElements[Random.Range(0, maxGift)];

            switch (gift.type)
            {
                case GiftType.Money:
                    ResourceManager.Instance.TotalMoney += gift.v;
                    Analytics.AddTotalMoney(gift.v, "gift", "money");
                    break;
                case GiftType.CastTopLetterBooster:
                    ResourceManager.Instance.BCastTopLetter.Count += gift.v;
                    Analytics.AddBooster(gift.v, "gift", "gift_top_cast");
                    break;
                case GiftType.FreezeTimeBooster:
                    ResourceManager.Instance.BFreezeTime.Count += gift.v;
                    Analytics.AddBooster(gift.v, "gift", "gift_freeze");
                    break;
            }

            if (OnGetGift != null)
                OnGetGift(gift);
        }
        
    }
}
