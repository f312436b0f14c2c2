/*
 * Drives a sign-in SDK through static SignInStandIn<T> calls and mirrors the signed-in account
 * into a VkProfile that also carries the player's game progress. Start runs InitSDK, which reports
 * success and then tries AutoLogin with the saved token. Both Login and AutoLogin end in
 * SDK_OnLogin, which stores the token, id and name under PrefsKey, builds the profile and pulls
 * progress from the server before raising OnLoginGame. The profile field is the shared state:
 * IsAuthorized, PutInfo, PopInfo and Logout all depend on whether it is null. Subclasses supply
 * the prefix, the profile type and the server read and write, while friend lists and invites go
 * straight to the SDK and come back as events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using SignIn;
using UnityEngine;
using net.priririx.words.WWWRequest;

namespace net.priririx.words
{
    /// <summary>
    /// What the Facebook and VK controllers share: sign-in through the sign-in SDK T (the token is
    /// saved for auto login), friend lists, invites, and the player's progress kept on the game's
    /// server under the network's id.
    /// </summary>
    public abstract class SocialController<T> : MonoBehaviour, ISocialNetwork where T : SignInStandIn<T>
    {
        /// <summary>
        /// Null while signed out; SetProfile sets it after a successful SDK login and Logout clears
        /// it.
        /// </summary>
        private VkProfile profile;
        /// <summary>
        /// True while an SDK login or a server read is pending; SDK_OnLogin and the GetInfo
        /// callback clear it.
        /// </summary>
        private bool isLoading;

        public event Action OnLoginGame;
        public event Action OnLogoutGame;
        public event Action<Sprite> OnPlayerAvatarDownloadComplete;
        public event Action<int> OnAuthorizationFailed;
        /// <summary>
        /// InitSDK raises this with true before any SDK call is made.
        /// </summary>
        public event Action<bool> OnInitSDK;
        public event Action<long> OnJoinGroupComplete;
        /// <summary>
        /// Both list events carry a List&lt;VkProfile&gt; as the object and the SDK's total count;
        /// isAlreadyInGame decides which of the two fires.
        /// </summary>
        public event Action<object, int> OnInviteListFriendsComplete;
        public event Action<object, int> OnAlreadyInGameListFriendsComplete;
        /// <summary>
        /// Invite events hand back the caller's data array unchanged, so a listener can tell which
        /// invite finished.
        /// </summary>
        public event Action<object[]> OnInviteFriendComplete;
        public event Action<object[]> OnInviteFriendFailed;

        public bool IsLoading { get { return isLoading; } }
        public bool IsAuthorized { get { return profile != null; } }
        /// <summary>
        /// True once a login has saved a token; AutoLogin uses it to decide whether to try a silent
        /// login.
        /// </summary>
        public bool IsIssetAccessToken { get { return PlayerPrefs.HasKey(PrefsKey + "_TOKEN"); } }
        public object Profile { get { return profile; } }
        public bool IsAllowShareToFeed { get; set; }
        public bool IsHavePublishPerm { get { return false; } }

        /// <summary>
        /// Prefix of the saved token, id and name.
        /// </summary>
        protected abstract string PrefsKey { get; }

        /// <summary>
        /// Builds the network's profile for an id; used for the signed-in player and for every
        /// friend that GetFriends returns.
        /// </summary>
        protected abstract VkProfile CreateProfile(string id);

        /// <summary>
        /// Writes a filled profile to the game's server; PutInfo calls it.
        /// </summary>
        protected abstract void SetInfo(VkProfile playerProfile);

        /// <summary>
        /// Reads the stored progress for an id; the DataRequest passed to the callback carries
        /// either an error or a JSON response that PopInfo parses.
        /// </summary>
        protected abstract void GetInfo(string id, Action<DataRequest> callback);

        private void Start()
        {
            InitSDK();
        }

        public void InitSDK()
        {
            if (OnInitSDK != null)
            {
                OnInitSDK(true);
            }
            // AutoLogin runs only after listeners have heard the SDK is ready, and it does nothing
            // when no token was saved.
            AutoLogin();
        }

        public void Login()
        {
            isLoading = true;
            // The SDK answers through SDK_OnLogin with either an account, or a null account and an
            // error code.
            SignInStandIn<T>.Login(SDK_OnLogin);
        }

        public void AutoLogin()
        {
            if (IsIssetAccessToken)
            {
                isLoading = true;
                // Reuses the token saved by an earlier SDK_OnLogin; a rejected token comes back as
                // a null account and raises OnAuthorizationFailed, while the saved keys stay until
                // Logout.
                SignInStandIn<T>.LoginWithToken(PlayerPrefs.GetString(PrefsKey + "_TOKEN"), SDK_OnLogin);
            }
        }

        public void OfflineLogin()
        {
        }

        public void Logout()
        {
            SignInStandIn<T>.Logout();
            // All three saved keys are removed, so IsIssetAccessToken turns false and the next
            // start does not log in silently.
            PlayerPrefs.DeleteKey(PrefsKey + "_TOKEN");
            PlayerPrefs.DeleteKey(PrefsKey + "_ID");
            PlayerPrefs.DeleteKey(PrefsKey + "_NAME");
            profile = null;
            if (OnLogoutGame != null)
            {
                OnLogoutGame();
            }
        }

        /// <summary>
        /// On success the progress is read from the server first; OnLoginGame follows once it is applied.
        /// </summary>
        private void SDK_OnLogin(Account account, int errorCode)
        {
            // Cleared first, so a failed login also leaves the loading flag off.
            isLoading = false;
            if (account == null)
            {
                if (OnAuthorizationFailed != null)
                {
                    OnAuthorizationFailed(errorCode);
                }
                return;
            }
            // The token is saved before the server read, so AutoLogin can work on the next start
            // even if that read fails.
            PlayerPrefs.SetString(PrefsKey + "_TOKEN", account.Token);
            PlayerPrefs.SetString(PrefsKey + "_ID", account.Id);
            PlayerPrefs.SetString(PrefsKey + "_NAME", account.Name);
            SetProfile(account.Id, account.Name);
            // OnLoginGame is raised from PopInfo's callback, after Apply, whether or not the
            // server answer could be used.
            PopInfo(() =>
            {
                if (OnLoginGame != null)
                {
                    OnLoginGame();
                }
            });
        }

        private void SetProfile(string id, string name)
        {
            profile = CreateProfile(id);
            profile.FirstName = name;
        }

        public void RequestPublishPerm()
        {
        }

        /// <summary>
        /// Sends the local progress to the game's server.
        /// </summary>
        public void PutInfo()
        {
            // SocialNetworkManager calls this for both networks on every full save, so the network
            // that is signed out returns here.
            if (profile == null)
            {
                return;
            }
            ResourceManager rm = ResourceManager.Instance;
            LevelManager lm = rm.LevelManager;
            // Local level data is flushed to PlayerPrefs first, because the per-language fields
            // below are read back from there as JSON strings.
            lm.SaveUserLevelToPlayerPrefs();
            profile.BestScore = rm.BestScore;
            profile.IsBuyNoAds = rm.IsNoAds;
            profile.TotalMoney = rm.TotalMoney;
            profile.RuUserLevelInfo = lm.GetJsonRuUserLevelInfoFromPlayerPrefs();
            profile.EnUserLevelInfo = lm.GetJsonEnUserLevelInfoFromPlayerPrefs();
            profile.EsUserLevelInfo = lm.GetJsonEsUserLevelInfoFromPlayerPrefs();
            profile.FrUserLevelInfo = lm.GetJsonFrUserLevelInfoFromPlayerPrefs();
            profile.ItUserLevelInfo = lm.GetJsonItUserLevelInfoFromPlayerPrefs();
            profile.GeUserLevelInfo = lm.GetJsonGeUserLevelInfoFromPlayerPrefs();
            profile.PtrbUserLevelInfo = lm.GetJsonPtrbUserLevelInfoFromPlayerPrefs();
            profile.TrUserLevelInfo = lm.GetJsonTrUserLevelInfoFromPlayerPrefs();
            profile.AmuletRang = rm.Energy.AmuletRang;
            profile.EnergyValue = rm.Energy.Value;
            profile.FreezeBoosterValue = rm.BFreezeTime.Count;
            profile.CastTopBoosterValue = rm.BCastTopLetter.Count;
            // The tutorial step travels as its integer value; Apply casts it back.
            profile.TutorialStep = (int)rm.StepTutorial;
            SetInfo(profile);
        }

        public void PopInfo()
        {
        }

        /// <summary>
        /// Reads the progress from the game's server and applies it; a player the server does not
        /// know yet gets the local progress sent instead.
        /// </summary>
        private void PopInfo(Action done)
        {
            // When signed out this returns without calling done.
            if (profile == null)
            {
                return;
            }
            isLoading = true;
            GetInfo(profile.VkId, (DataRequest d) =>
            {
                isLoading = false;
                // A request error, or a response that does not parse to a JSON object, leaves
                // answer null; nothing is then applied or sent.
                Dictionary<string, object> answer = d.error == null ? Json.Deserialize(d.response) as Dictionary<string, object> : null;
                // The profile is checked again because Logout may have cleared it while the
                // request was in flight.
                if (answer != null && profile != null)
                {
                    // An error key means the server has no record for this id, so the local
                    // progress is uploaded to create one.
                    if (answer.ContainsKey("error"))
                    {
                        PutInfo();
                    }
                    else
                    {
                        // Server values overwrite the profile, and Apply then copies them over the
                        // local progress.
                        profile.Deserialize(answer);
                        Apply(profile);
                    }
                }
                if (done != null)
                {
                    done();
                }
            });
        }

        private static void Apply(VkProfile p)
        {
            ResourceManager rm = ResourceManager.Instance;
            LevelManager lm = rm.LevelManager;
            rm.BestScore = p.BestScore;
            rm.IsNoAds = p.IsBuyNoAds;
            rm.TotalMoney = p.TotalMoney;
            // A missing language entry is stored as an empty string rather than null.
            lm.SetJsonRuUserLevelInfoToPlayerPrefs(p.RuUserLevelInfo ?? string.Empty);
            lm.SetJsonEnUserLevelInfoToPlayerPrefs(p.EnUserLevelInfo ?? string.Empty);
            lm.SetJsonEsUserLevelInfoToPlayerPrefs(p.EsUserLevelInfo ?? string.Empty);
            lm.SetJsonFrUserLevelInfoToPlayerPrefs(p.FrUserLevelInfo ?? string.Empty);
            lm.SetJsonItUserLevelInfoToPlayerPrefs(p.ItUserLevelInfo ?? string.Empty);
            lm.SetJsonGeUserLevelInfoToPlayerPrefs(p.GeUserLevelInfo ?? string.Empty);
            lm.SetJsonPtrbUserLevelInfoToPlayerPrefs(p.PtrbUserLevelInfo ?? string.Empty);
            lm.SetJsonTrUserLevelInfoToPlayerPrefs(p.TrUserLevelInfo ?? string.Empty);
            // The level manager reloads only after all eight languages are written, so it picks up
            // the server's data.
            lm.LoadFromPlayerPrefs();
            rm.Energy.AmuletRang = p.AmuletRang;
            // The amulet rank is set on the Energy object and also written directly to PlayerPrefs
            // under Energy's key.
            PlayerPrefs.SetInt(Energy.ENERGY_AMULET, p.AmuletRang);
            rm.Energy.Value = p.EnergyValue;
            rm.Energy.SaveToPlayerPrefs();
            rm.BFreezeTime.Count = p.FreezeBoosterValue;
            rm.BCastTopLetter.Count = p.CastTopBoosterValue;
            // The setter is called only when the step differs, so an unchanged step does not go
            // through it again.
            if (rm.StepTutorial != (TutorialStep)p.TutorialStep)
            {
                rm.StepTutorial = (TutorialStep)p.TutorialStep;
            }
            // One Save at the end commits every PlayerPrefs write above.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The SDK is asked a frame later, so its answer comes after UIVkFriends marks itself loading.
        /// </summary>
        public void GetFriendList(bool isAlreadyInGame, int count, int offset)
        {
            StartCoroutine(LoadFriends(isAlreadyInGame, count, offset));
        }

        private IEnumerator LoadFriends(bool isAlreadyInGame, int count, int offset)
        {
            yield return null;
            // The SDK takes offset before count, the reverse of this method's parameter order.
            SignInStandIn<T>.GetFriends(isAlreadyInGame, offset, count, (List<Account> accounts, int total) =>
            {
                // A failed request (nobody logged in) raises no list event, so the list asks again next time.
                if (accounts == null)
                {
                    return;
                }
                // Each friend becomes a profile with only its id and name set; for example, a page
                // of 20 accounts with a total of 57 yields 20 profiles, and the listener gets 57
                // for paging.
                List<VkProfile> friends = new List<VkProfile>();
                foreach (Account account in accounts)
                {
                    VkProfile friend = CreateProfile(account.Id);
                    friend.FirstName = account.Name;
                    friends.Add(friend);
                }
                Action<object, int> complete = isAlreadyInGame ? OnAlreadyInGameListFriendsComplete : OnInviteListFriendsComplete;
                if (complete != null)
                {
                    complete(friends, total);
                }
            });
        }

        public void InviteFriends()
        {
        }

        public void InviteFriend(long friendId, object[] data)
        {
            // The friend id goes to the SDK as a decimal string, and the callback reports only
            // success or failure.
            SignInStandIn<T>.Invite(friendId.ToString(), (bool ok) =>
            {
                Action<object[]> result = ok ? OnInviteFriendComplete : OnInviteFriendFailed;
                if (result != null)
                {
                    result(data);
                }
            });
        }

        public void JoinGroup(long groupId)
        {
        }

        public void ShareToFeed(string spriteName)
        {
        }
    }
}
