/*
 * Holds one player's profile as settable properties and converts it to and from JSON through
 * MiniJSON. Serialize copies every property except the Avatar sprite into a dictionary under
 * snake_case keys, writes booleans as 1 or 0, and returns the JSON text. All three Deserialize
 * overloads end in the dictionary version: the string overload parses JSON first, and the object
 * overload casts a value that is already parsed. The dictionary version sets only the properties
 * whose keys are present, so absent keys leave earlier values unchanged, and Serialize output can
 * be read back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.MiniJSON;

namespace net.priririx.words.WWWRequest
{
    public class VkProfile
    {
        public string VkId { set; get; }
        public string FirstName { set; get; }
        public string LastName { set; get; }
        public string AvatarLink { set; get; }
        /// <summary>
        /// Neither serialized nor deserialized, so it is lost in a JSON round trip.
        /// </summary>
        public Sprite Avatar { set; get; }
        public int BestScore { set; get; }
        public bool IsBuyNoAds { set; get; }
        public int TotalMoney { set; get; }
        public string RuUserLevelInfo { set; get; }
        public string EnUserLevelInfo { set; get; }
        public string EsUserLevelInfo { set; get; }
        public string FrUserLevelInfo { set; get; }
        public string GeUserLevelInfo { set; get; }
        public string ItUserLevelInfo { set; get; }
        public string PtrbUserLevelInfo { set; get; }
        public string TrUserLevelInfo { set; get; }
        public int AmuletRang { set; get; }
        public float EnergyValue { set; get; }
        /// <summary>
        /// Kept as plain text and passed through both ways without parsing.
        /// </summary>
        public string LastSaveEnergy { set; get; }
        public int FreezeBoosterValue { set; get; }
        public int CastTopBoosterValue { set; get; }
        public int TutorialStep { set; get; }
        public bool IsMemberOurGameGroup { set; get; }
        public bool IsMemberVkGameGroup { set; get; }

        /// <summary>
        /// Keys here match the ones Deserialize reads, so Deserialize(Serialize()) restores every
        /// property except Avatar; Add throws on a repeated key, so each key must stay unique.
        /// </summary>
        public string Serialize()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("id", VkId);
            dict.Add("first_name", FirstName);
            dict.Add("last_name", LastName);
            dict.Add("photo_200", AvatarLink);
            dict.Add("best_score", BestScore);
            // Booleans are written as the integers 1 and 0, matching the == 1 test in Deserialize.
            dict.Add("is_buy_no_ads", IsBuyNoAds ? 1 : 0);
            dict.Add("total_money", TotalMoney);
            dict.Add("ru_user_level_info", RuUserLevelInfo);
            dict.Add("en_user_level_info", EnUserLevelInfo);
            dict.Add("es_user_level_info", EsUserLevelInfo);
            dict.Add("fr_user_level_info", FrUserLevelInfo);
            dict.Add("ge_user_level_info", GeUserLevelInfo);
            dict.Add("it_user_level_info", ItUserLevelInfo);
            dict.Add("ptrb_user_level_info", PtrbUserLevelInfo);
            dict.Add("tr_user_level_info", TrUserLevelInfo);
            dict.Add("amulet_rang", AmuletRang);
            dict.Add("energy_value", EnergyValue);
            dict.Add("last_save_energy", LastSaveEnergy);
            dict.Add("freeze_booster_value", FreezeBoosterValue);
            dict.Add("cast_top_booster_value", CastTopBoosterValue);
            dict.Add("tutorial_step", TutorialStep);
            dict.Add("is_member_our_group", IsMemberOurGameGroup ? 1 : 0);
            dict.Add("is_member_vk_game_group", IsMemberVkGameGroup ? 1 : 0);

            return Json.Serialize(dict);
        }

        /// <summary>
        /// A null dictionary throws at the first TryGetValue. Each key is optional, and a missing
        /// key leaves its property as it was.
        /// </summary>
        public void Deserialize(Dictionary<string, object> vkProfileDict)
        {
            object tVkId;
            if(vkProfileDict.TryGetValue("id", out tVkId))
            {
                // Convert.ToString turns a JSON null into an empty string and a numeric id such as
                // 42 into "42", so the id ends up as text however the server sends it.
                VkId = Convert.ToString(tVkId);
            }
            object tFirstName;
            if (vkProfileDict.TryGetValue("first_name", out tFirstName))
            {
                FirstName = Convert.ToString(tFirstName);
            }
            object tLastName;
            if (vkProfileDict.TryGetValue("last_name", out tLastName))
            {
                LastName = Convert.ToString(tLastName);
            }
            object tAvatarLink;
            if (vkProfileDict.TryGetValue("photo_200", out tAvatarLink))
            {
                AvatarLink = Convert.ToString(tAvatarLink);
            }
            object tBestScore;
            if (vkProfileDict.TryGetValue("best_score", out tBestScore))
            {
                // MiniJSON yields whole numbers as long and fractions as double. Convert.ToInt32
                // accepts both and rounds a double to the nearest even integer on ties (2.5
                // becomes 2). It also parses numeric strings, turns null into 0 and throws on
                // values outside the int range.
                BestScore = Convert.ToInt32(tBestScore);
            }
            object tIsBuyNoAds;
            if (vkProfileDict.TryGetValue("is_buy_no_ads", out tIsBuyNoAds))
            {
                // Only an exact 1 means true: 1 or "1" gives true, while 0, 2 or null give false.
                IsBuyNoAds = Convert.ToInt32(tIsBuyNoAds) == 1;
            }
            object tRuUserLevelInfo;
            object tEnUserLevelInfo;
            object tEsUserLevelInfo;
            object tFrUserLevelInfo;
            object tGeUserLevelInfo;
            object tItUserLevelInfo;
            object tPtrbUserLevelInfo;
            object tTrUserLevelInfo;
            object tTotalMoney;
            if (vkProfileDict.TryGetValue("total_money", out tTotalMoney))
            {
                TotalMoney = Convert.ToInt32(tTotalMoney);
            }
            if (vkProfileDict.TryGetValue("ru_user_level_info", out tRuUserLevelInfo))
            {
                RuUserLevelInfo = Convert.ToString(tRuUserLevelInfo);
            }
            if (vkProfileDict.TryGetValue("en_user_level_info", out tEnUserLevelInfo))
            {
                EnUserLevelInfo = Convert.ToString(tEnUserLevelInfo);
            }
            if (vkProfileDict.TryGetValue("es_user_level_info", out tEsUserLevelInfo))
            {
                EsUserLevelInfo = Convert.ToString(tEsUserLevelInfo);
            }
            if (vkProfileDict.TryGetValue("fr_user_level_info", out tFrUserLevelInfo))
            {
                FrUserLevelInfo = Convert.ToString(tFrUserLevelInfo);
            }
            if (vkProfileDict.TryGetValue("ge_user_level_info", out tGeUserLevelInfo))
            {
                GeUserLevelInfo = Convert.ToString(tGeUserLevelInfo);
            }
            if (vkProfileDict.TryGetValue("it_user_level_info", out tItUserLevelInfo))
            {
                ItUserLevelInfo = Convert.ToString(tItUserLevelInfo);
            }
            if (vkProfileDict.TryGetValue("ptrb_user_level_info", out tPtrbUserLevelInfo))
            {
                PtrbUserLevelInfo = Convert.ToString(tPtrbUserLevelInfo);
            }
            if (vkProfileDict.TryGetValue("tr_user_level_info", out tTrUserLevelInfo))
            {
                TrUserLevelInfo = Convert.ToString(tTrUserLevelInfo);
            }
            object tAmuletRang;
            if (vkProfileDict.TryGetValue("amulet_rang", out tAmuletRang))
            {
                AmuletRang = Convert.ToInt32(tAmuletRang);
            }
            object tEnergyValue;
            if (vkProfileDict.TryGetValue("energy_value", out tEnergyValue))
            {
                // Convert.ToSingle narrows the double that MiniJSON produces to float, so some
                // precision can be lost.
                EnergyValue = Convert.ToSingle(tEnergyValue);
            }
            object tLastSaveEnergy;
            if (vkProfileDict.TryGetValue("last_save_energy", out tLastSaveEnergy))
            {
                LastSaveEnergy = Convert.ToString(tLastSaveEnergy);
            }
            object tFreezeBoosterValue;
            if (vkProfileDict.TryGetValue("freeze_booster_value", out tFreezeBoosterValue))
            {
                FreezeBoosterValue = Convert.ToInt32(tFreezeBoosterValue);
            }
            object tCastTopBoosterValue;
            if (vkProfileDict.TryGetValue("cast_top_booster_value", out tCastTopBoosterValue))
            {
                CastTopBoosterValue = Convert.ToInt32(tCastTopBoosterValue);
            }
            object tTutorialStep;
            if (vkProfileDict.TryGetValue("tutorial_step", out tTutorialStep))
            {
                TutorialStep = Convert.ToInt32(tTutorialStep);
            }
            object tIsMemberOurGameGroup;
            if (vkProfileDict.TryGetValue("is_member_our_group", out tIsMemberOurGameGroup))
            {
                // Applies the same 1-means-true rule as is_buy_no_ads to both group flags.
                IsMemberOurGameGroup = Convert.ToInt32(tIsMemberOurGameGroup) == 1;
            }
            object tIsMemberVkGameGroup;
            if (vkProfileDict.TryGetValue("is_member_vk_game_group", out tIsMemberVkGameGroup))
            {
                IsMemberVkGameGroup = Convert.ToInt32(tIsMemberVkGameGroup) == 1;
            }
        }

        /// <summary>
        /// The as cast yields null when the parsed JSON is not an object, such as an array or a
        /// number, and the dictionary overload then throws at its first lookup.
        /// </summary>
        public void Deserialize(string jsonValue)
        {
            var vkProfileDict = Json.Deserialize(jsonValue) as Dictionary<string, object>;
            Deserialize(vkProfileDict);
        }

        /// <summary>
        /// Takes values already parsed by Json.Deserialize; anything other than a
        /// Dictionary&lt;string, object&gt; becomes null, and a JSON string passed as object is not
        /// parsed here.
        /// </summary>
        public void Deserialize(object obj)
        {
            var vkProfileDict = obj as Dictionary<string, object>;
            Deserialize(vkProfileDict);
        }
    }
}
