/*
 * Tracks a regenerating energy pool that is clamped to zero through the shared static MaxEnergy
 * cap and persisted in PlayerPrefs as a value plus a Unix timestamp. On start and on resume,
 * InitEnergy reloads the amulet rank, cap and value, then credits regeneration for the seconds
 * since the last save. A coroutine then adds one second's regeneration each second and saves every
 * sixtieth tick. Game actions spend, refund or refill energy through Value, whose setter clamps
 * and raises OnChangeEnergy. The regeneration rate and cap both scale with amulet rank.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace net.priririx.words {
    public class Energy : MonoBehaviour {
        #region Interface
        /// <summary>
        /// PlayerPrefs keys for the save timestamp, the stored energy value and the amulet rank.
        /// </summary>
        public static String LAST_SAVE_ENERGY = "LAST_SAVE_ENERGY";
        public static String ENERGY_VALUE = "ENERGY_VALUE";
        public static String ENERGY_AMULET = "ENERGY_AMULET";
        #endregion
        private float minEnergy = 0f;
        public static float MaxEnergy = 50f;
        private int amuletRang = 0;
        private float energyValue;
        /// <summary>
        /// At rank 0 this is roughly one point every 180 seconds, so a full 50-point refill takes
        /// about 9000 seconds.
        /// </summary>
        private float recoveryEnergyPerSecond = 0.00555555f;
        private int intervalSaveEnergy = 60;

        #region Interface
        private ResourceManager _resourceManager
        {
            get
            {
                return ResourceManager.Instance;
            }
        }
        private LevelManager _levelManager
        {
            get
            {
                return ResourceManager.Instance.LevelManager;
            }
        }
        public float CostNewGame
        {
            get
            {
                // A new game is free while fewer than 7 words are open; after that the cost steps
                // up with the current word's index: below 40 costs 10, 40 to 79 costs 15, and 80
                // or more costs 20.
                if (_levelManager.GetCountAllOpenWords() < 7)
                {
                    return 0;
                }
                else
                {
                    int currentWordNumber = _levelManager.GetIndexWordById(_levelManager.CurrentWordId);
                    if (currentWordNumber < 40)
                    {
                        return 10f;
                    }
                    else if (currentWordNumber >= 40 && currentWordNumber < 80)
                    {
                        return 15f;
                    }
                    else if (currentWordNumber >= 80)
                    {
                        return 20f;
                    }
                    return 10f;
                }
            }
        }
        public int CostRecoveryEnergyMoney
        {
            get
            {
                // Four money units per missing point, rounded up, e.g. 12.7 missing points gives
                // 50.8, which becomes 51.
                return Mathf.CeilToInt((MaxEnergy - Value) * 4);
            }
        }
        public float Value
        {
            get
            {
                return energyValue;
            }

            set
            {
                // Clamping keeps IsFull's exact equality test meaningful, because any overshoot
                // lands exactly on MaxEnergy.
                energyValue = Mathf.Clamp(value, minEnergy, MaxEnergy);
                if (OnChangeEnergy != null)
                {
                    OnChangeEnergy(energyValue);
                }
            }
        }
        public float PercentToRecovery
        {
            get
            {
                return (Value * 100) / MaxEnergy;
            }
        }
        public string TimeRecoveryFormat
        {
            get
            {
                // Seconds until full equal the missing points divided by the rank-scaled rate,
                // e.g. 10 missing points at rank 0 take about 1800 seconds.
                float timeToRecovery = (Energy.MaxEnergy - Value) / (recoveryEnergyPerSecond * (AmuletRang + 1));
                return Helpers.FormatTimeWithHours(timeToRecovery);
            }
        }
        public int MinuteToRecovery
        {
            get
            {
                float timeToRecovery = (Energy.MaxEnergy - Value) / (recoveryEnergyPerSecond * (AmuletRang + 1));

                return Mathf.CeilToInt(timeToRecovery / 60);
            }
        }
        public DateTime RestoreTimeAllEnergy
        {
            get
            {
                float timeToRecovery = (Energy.MaxEnergy - Value) / (recoveryEnergyPerSecond * (AmuletRang + 1));
                return DateTime.UtcNow.AddSeconds(timeToRecovery);
            }
        }
        public bool IsFull
        {
            get
            {
                return Value == MaxEnergy;
            }
        }
        public int AmuletRang
        {
            set
            {
                amuletRang = value;
                // Rank 1 sets the cap to 100 and rank 2 to 150, while rank 0 leaves the current
                // cap as it is. Value is not re-clamped here; the new cap applies on its next
                // assignment.
                if (amuletRang > 0)
                {
                    MaxEnergy = 50f * (amuletRang + 1);
                }
                if (OnChangeAmuletRang != null)
                {
                    OnChangeAmuletRang(amuletRang);
                }
            }
            get
            {
                return amuletRang;
            }
        }
        public event _SimpleDelegate<float> OnChangeEnergy;
        public event _SimpleDelegate<int> OnChangeAmuletRang;
        private void Start()
        {
            InitEnergy();
            StartCoroutine(UpdateEnergy());
        }
        /// <summary>
        /// Saving on pause and re-running InitEnergy on resume credits the time spent away from the
        /// app.
        /// </summary>
        void OnApplicationPause(bool isPause)
        {
            if (isPause)
            {
                SaveToPlayerPrefs();
            }
            else
            {
                InitEnergy();
            }
        }
        void InitEnergy()
        {
            // The rank and cap must be restored before Value is read, so that the stored value is
            // clamped against the raised cap rather than the base 50.
            AmuletRang = PlayerPrefs.GetInt(ENERGY_AMULET, 0);
            if (AmuletRang > 0)
            {
                MaxEnergy = 50f * (AmuletRang + 1);
            }

            // With no saved value the pool starts full.
            Value = PlayerPrefs.GetFloat(ENERGY_VALUE, MaxEnergy);

            // With no saved timestamp the current time is used, so a first run gains nothing from
            // elapsed time.
            string strLastTime = GetLastSaveEnergyFromPlayerPrefs();
            double lastTime = Convert.ToDouble(strLastTime);

            double curTime = Helpers.GetCurrentUnixTimestamp();
            double intervalUsedTime;

            intervalUsedTime = curTime - lastTime;

            // Offline regeneration, e.g. 3600 seconds away at rank 1 adds about 3600 × 0.0055 × 2
            // ≈ 40 points, clamped to the cap.
            Value += Convert.ToSingle(intervalUsedTime) * recoveryEnergyPerSecond * (AmuletRang + 1);
        }
        IEnumerator UpdateEnergy()
        {
            // Counts down one tick per second so that a save happens about once a minute, even
            // while energy is full.
            int countBeforeSave = intervalSaveEnergy;
            while (true)
            {
                yield return new WaitForSeconds(1);
                if (Value < MaxEnergy)
                {
                    Value += recoveryEnergyPerSecond * (AmuletRang + 1);
                }

                countBeforeSave--;
                if (countBeforeSave == 0)
                {
                    SaveToPlayerPrefs();
                    countBeforeSave = intervalSaveEnergy;
                }
            }
        }
        public String GetLastSaveEnergyFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(LAST_SAVE_ENERGY, Helpers.GetCurrentUnixTimestamp().ToString());
        }
        public bool IsEnoughEnergyForNewGame
        {
            get
            {
                // Strictly greater, so energy exactly equal to the cost, e.g. 10 against a cost of
                // 10, is not enough.
                return Value - CostNewGame > 0;
            }
        }
        public void UseEnergyForNewGame()
        {
            Value -= CostNewGame;
            SaveToPlayerPrefs();
        }
        public void AddEnergyForOneGame()
        {
            // Refunds the cost as computed at the moment of the call and does not save.
            Value += CostNewGame;
        }
        public void RecoveryEnergy()
        {
            Value = MaxEnergy;
            SaveToPlayerPrefs();
        }
        public void BuyEnergyAmulet()
        {
            // The rank is raised first so that the added 50 points clamp against the new cap, e.g.
            // rank 0 with 50 points becomes rank 1 with 100.
            AmuletRang++;
            Value += 50f;
            PlayerPrefs.SetInt(ENERGY_AMULET, AmuletRang);
            SaveToPlayerPrefs();
        }
        public void SaveToPlayerPrefs()
        {
            double timestamp = Helpers.GetCurrentUnixTimestamp();

            // Storing the timestamp together with the value lets InitEnergy compute the
            // regeneration since this point.
            PlayerPrefs.SetString(LAST_SAVE_ENERGY, timestamp.ToString());
            PlayerPrefs.SetFloat(ENERGY_VALUE, Value);
            PlayerPrefs.Save();
        }
        #endregion
    }
}
