/*
 * Checks the shop and special offers, the more-games button, sharing a word, VK login and friend
 * lists, syncing progress with a local game server, the delayed ad-id post, play-time counting and
 * the cloud switch. Tests that need the network start a GameServer and pass its URL to StartGame.
 * Until then runs the scene in real time until the server's state or the game's state matches.
 * Purchases go through only after StandInStore.PayNextPurchase is set. VK behaviour is set up
 * through the static VkStandIn account and friend lists, which Dispose clears together with the
 * server so each test starts empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Example;
using LocalServer;
using net.priririx.words;
using net.priririx.words.WWWRequest;
using SignIn;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Shop and offers, more games, the rewarded continue, social networks and the
    /// game's server, sharing a word, play time, ad-id post and the cloud switch.
    /// </summary>
    public class StoreAndSocialTests : GameTest
    {
        /// <summary>
        /// The VK account most tests log in with. Its Id "1001" is the key under which the server
        /// stores the player in VkUsers.
        /// </summary>
        private static readonly Account Player = new Account { Id = "1001", Name = "Player", Token = "token" };
        /// <summary>
        /// Stays null until StartServer is called, so Dispose stops it only in tests that started
        /// one.
        /// </summary>
        private GameServer server;

        public override void Dispose()
        {
            // The server is stopped and the static VK and Facebook state reset before the base
            // cleanup, so nothing carries into the next test.
            server?.Stop();
            VkStandIn.Reset();
            FacebookStandIn.Reset();
            base.Dispose();
        }

        private string StartServer(string salt = "YOUR_REQUEST_SALT")
        {
            // The URL returned by Start is what StartGame receives. One test passes a different
            // salt and expects the game to apply nothing from that server.
            server = new GameServer(salt);
            return server.Start();
        }

        private void ToMap()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
        }

        /// <summary>
        /// Runs the game until the condition holds; requests to the local server take real time.
        /// </summary>
        private void Until(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Gives up after 5 seconds of wall time. Each round moves the scene 0.1 seconds and
            // sleeps 5 ms so the server's replies can arrive. The final assertion fails the test
            // if the condition never held.
            while (!condition() && clock.ElapsedMilliseconds < 5000)
            {
                Scene.Wait(0.1f);
                Thread.Sleep(5);
            }
            Assert.True(condition());
        }

        private static ISocialNetwork Vk
        {
            get { return SocialNetworkManager.Instance.VkController; }
        }

        private static bool Shown(Component popup)
        {
            // Uses activeSelf, so only the popup's own flag counts, whatever its parents are.
            return popup.gameObject.activeSelf;
        }

        /// <summary>
        /// The prices come from the store product data in the scene's text. An unpaid tap grants
        /// nothing. PayNextPurchase pays for one purchase only, so of the two taps that follow,
        /// just one adds 500.
        /// </summary>
        [Fact]
        public void MoneyShopShowsStorePricesAndGrantsOnlyAPaidPack()
        {
            ToMap();
            Tap("UIController.ClickMoneyShop");
            Scene.Wait(1f);
            string shown = Scene.Show();
            Assert.Contains("Price_coins_500: 0.99 $", shown);
            Assert.Contains("Price_coins_5000: 7.99 $", shown);

            Tap("UIShopMoney.ClickBuyProduct", "coins_500");
            Assert.Equal(0, Scene.Resources.TotalMoney);
            StandInStore.PayNextPurchase = true;
            Tap("UIShopMoney.ClickBuyProduct", "coins_500");
            Tap("UIShopMoney.ClickBuyProduct", "coins_500");
            Assert.Equal(500, Scene.Resources.TotalMoney);
        }

        [Fact]
        public void FirstDayOfferShowsTimeLeftAndClosesWhenBought()
        {
            ToMap();
            Tap("UIController.AnimShowPopupFromTop", "UIFirstDaySpecialOfferPopup");
            Scene.Wait(1f);
            UIFirstDaySpecialOfferPopup popup = Scene.Get<UIFirstDaySpecialOfferPopup>();
            // The timer starts just under a full day, so right after the first start it reads
            // 23:59 and some seconds.
            Assert.StartsWith("23:59:", Field<Text>(popup, "timeText").text);
            Assert.True(Scene.Get<FirstDaySpecialOffer>().IsFirstDayOfferAvailable);

            Tap("UIFirstDaySpecialOfferPopup.ClickBuyOffer");
            Scene.Wait(1f);
            Assert.True(Shown(popup));
            Assert.Equal(0, Scene.Resources.TotalMoney);

            StandInStore.PayNextPurchase = true;
            Tap("UIFirstDaySpecialOfferPopup.ClickBuyOffer");
            Scene.Wait(1f);
            Assert.False(Shown(popup));
            // Only the paid tap grants 1200, hides the popup and makes the offer unavailable.
            Assert.Equal(1200, Scene.Resources.TotalMoney);
            Assert.False(Scene.Get<FirstDaySpecialOffer>().IsFirstDayOfferAvailable);
        }

        [Fact]
        public void FirstDayOfferEndsADayAfterTheFirstLaunch()
        {
            StartGame();
            // Moves the saved first launch back by the offer's lifetime plus 5, so after Restart
            // the offer has run out and its timer reads zero.
            double firstLaunch = Scene.Resources.FirstLaunchGame - FirstDaySpecialOffer.FirstDaySpecialOfferLifetime - 5;
            PlayerPrefs.SetString("FIRST_LAUNCH_GAME", firstLaunch.ToString());
            Restart();
            Scene.Wait(2f);
            Assert.False(Scene.Get<FirstDaySpecialOffer>().IsFirstDayOfferAvailable);
            Tap("UIController.AnimShowPopupFromTop", "UIFirstDaySpecialOfferPopup");
            Assert.Equal("00:00:00", Field<Text>(Scene.Get<UIFirstDaySpecialOfferPopup>(), "timeText").text);
        }

        /// <summary>
        /// Asking for the bonus offer before consent and before the map shows nothing. On the map
        /// it shows. A paid purchase grants 2000 and closes it, and the offer then no longer shows.
        /// </summary>
        [Fact]
        public void BonusOfferShowsOnlyOnTheMapToAPlayerWithoutIt()
        {
            StartGame();
            UIBonusMoneySpecialOfferPopup popup = Scene.Get<UIBonusMoneySpecialOfferPopup>();
            Tap("UIController.ShowBonusMoneyOffer");
            Scene.Wait(2f);
            Assert.False(Shown(popup));

            Tap("UIGDPR.ClickAccept");
            Tap("UIController.ClickToMap");
            Tap("UIController.ShowBonusMoneyOffer");
            Scene.Wait(2f);
            Assert.True(Shown(popup));
            Tap("UIBonusMoneySpecialOfferPopup.ClickBuyOffer");
            Scene.Wait(1f);
            Assert.True(Shown(popup));
            // No button grants the offer past the store.
            Assert.False(Scene.Tap("BonusMoneyOffer.Buy"));
            Assert.Equal(0, Scene.Resources.TotalMoney);

            StandInStore.PayNextPurchase = true;
            Tap("UIBonusMoneySpecialOfferPopup.ClickBuyOffer");
            Scene.Wait(1f);
            Assert.False(Shown(popup));
            Assert.Equal(2000, Scene.Resources.TotalMoney);
            Tap("UIController.ShowBonusMoneyOffer");
            Scene.Wait(2f);
            Assert.False(Shown(popup));
        }

        /// <summary>
        /// The same paid offer bought twice in one session, and again after Restart, grants 1200
        /// only once, so the grant is remembered across restarts.
        /// </summary>
        [Fact]
        public void APaidOfferGrantsOnlyOnceEvenAfterARestart()
        {
            StartGame();
            StandInStore.PayNextPurchase = true;
            InAppManager.Instance.BuyProductID(InAppManager.FIRST_DAY_OFFER);
            StandInStore.PayNextPurchase = true;
            InAppManager.Instance.BuyProductID(InAppManager.FIRST_DAY_OFFER);
            Assert.Equal(1200, Scene.Resources.TotalMoney);
            Restart();
            StandInStore.PayNextPurchase = true;
            InAppManager.Instance.BuyProductID(InAppManager.FIRST_DAY_OFFER);
            Assert.Equal(1200, Scene.Resources.TotalMoney);
        }

        [Fact]
        public void MoreGamesPlaysTheRewardedAd()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Tap("UIMainMenu.ClickForMoreGames");
            Console.SetOut(console);
            // The rewarded ad is shown, as the console line proves, and no URL is opened.
            Assert.Contains("Ads stand-in: showed", log.ToString());
            Assert.Empty(Application.OpenedUrls);
        }

        [Fact]
        public void MoreGamesOpensTheStorePageWhenNoAdIsReady()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            // When no ad is ready, the button opens the developer's store page exactly once.
            Advertisement.Ready = false;
            Tap("UIMainMenu.ClickForMoreGames");
            Assert.Single(Application.OpenedUrls, url => url.StartsWith("https://play.google.com/store/apps/dev"));
        }

        [Fact]
        public void ShareOnAScoredWordsCardOpensTheShareDialog()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            // Opening all words gives level 1 a score, so its card offers sharing. The single
            // share must carry a store link and a non-empty texture.
            TapDeveloperTool("ClickOpenAllWords");
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
            Assert.True(Scene.TapMap(1));
            Scene.Wait(1f);
            Tap("UICardWord.ClickShare");
            Scene.Wait(0.1f);
            var share = Assert.Single(FMNativeUtils.Instance.Shares);
            Assert.Contains("play.google.com", share.text);
            Assert.True(share.texture.width > 0 && share.texture.height > 0);
        }

        [Fact]
        public void LoginFailsWithoutALocalAccountAndLogoutForgetsIt()
        {
            StartGame();
            int failure = 0;
            // Without a local account, login fails with code 1. With one it succeeds. Both login
            // and logout survive Restart.
            Vk.OnAuthorizationFailed += code => failure = code;
            Tap("UIController.ClickVkLogin");
            Assert.Equal(1, failure);
            Assert.False(Vk.IsAuthorized);

            VkStandIn.LocalAccount = Player;
            Tap("UIController.ClickVkLogin");
            Assert.True(Vk.IsAuthorized);
            Restart();
            Assert.True(Vk.IsAuthorized);
            Tap("UIController.ClickVkLogout");
            Assert.False(Vk.IsAuthorized);
            Restart();
            Assert.False(Vk.IsAuthorized);
        }

        /// <summary>
        /// The friend accounts must be set before StartGame. Not-in-game friends get Ids from 3000
        /// and the names "Friend 0", "Friend 1" and so on in order. One in-game friend, Anna, is
        /// always added.
        /// </summary>
        private UIVkFriends OpenVkFriends(int notInGame)
        {
            VkStandIn.LocalAccount = Player;
            for (int i = 0; i < notInGame; i++)
            {
                VkStandIn.FriendsNotInGame.Add(new Account { Id = (3000 + i).ToString(), Name = "Friend " + i });
            }
            VkStandIn.FriendsInGame.Add(new Account { Id = "4000", Name = "Anna" });
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Tap("UIController.ClickVkLogin");
            Tap("UIController.ClickToVkPanel");
            Scene.Wait(1f);
            Tap("UIController.ClickToVkFriendsButton");
            Scene.Wait(1f);
            return Scene.Get<UIVkFriends>();
        }

        private static UIVkUserValue[] Rows(UIVkFriends friends, string panel)
        {
            // Reads the private panel field and takes the rows under its first child, inactive
            // ones included.
            return Field<GameObject>(friends, panel).transform.GetChild(0).GetComponentsInChildren<UIVkUserValue>(true);
        }

        private static string Name(UIVkUserValue row)
        {
            return Field<Text>(row, "nameText").text;
        }

        [Fact]
        public void VkFriendTabsListFriendsAndSendAnInvite()
        {
            UIVkFriends friends = OpenVkFriends(3);
            Assert.Equal(3, Rows(friends, "NotGameFriendsPanel").Length);
            Assert.Equal("Anna", Name(Assert.Single(Rows(friends, "InGameFriendsPanel"))));
            Tap("UIVkFriends.ClickOnInGameFriendsButton");
            Assert.False(Field<GameObject>(friends, "NotGameFriendsPanel").activeSelf);
            Tap("UIVkFriends.ClickOnNotGameFriendsButton");

            // The button of the second row is fetched before the tap so its state can be checked
            // afterwards.
            Button invite = Field<Button>(Rows(friends, "NotGameFriendsPanel")[1], "inviteButton");
            Tap("UIVkUserValue.inviteButton", "1");
            UISmallPopupWindow popup = Field<UISmallPopupWindow>(friends, "popupWindow");
            Assert.True(popup.gameObject.activeSelf);
            Assert.EndsWith("Friend 1", popup.MessageLabel.text);
            // Confirming sends one invite to Friend 1's Id 3001, then hides both the popup and
            // that row's invite button.
            Tap("UISmallPopupWindow.YesButton");
            Assert.Equal(new[] { "3001" }, VkStandIn.Invites);
            Assert.False(popup.gameObject.activeSelf);
            Assert.False(invite.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(45, 20, 40, 45)]
        [InlineData(0, 0, 0, 0)]
        public void VkFriendsPageTwentyAtATimeUpToTheTotal(int total, int first, int second, int third)
        {
            UIVkFriends friends = OpenVkFriends(total);
            int[] loaded = new int[3];
            for (int page = 0; page < 3; page++)
            {
                if (page > 0)
                {
                    // Scrolling the not-in-game grid to (0,0) asks for the next page. For 45
                    // friends the rows grow 20, 40, 45, and with none they stay at 0.
                    Tap("UIVkFriends.OnNotGameGridValueChanges", "0,0");
                    Scene.Wait(0.1f);
                }
                loaded[page] = Rows(friends, "NotGameFriendsPanel").Length;
            }
            Assert.Equal(new[] { first, second, third }, loaded);
            Assert.Equal(Enumerable.Range(0, third).Select(i => "Friend " + i), Rows(friends, "NotGameFriendsPanel").Select(Name));
        }

        [Fact]
        public void OneFriendListsReplyLeavesTheOtherListsPageRequestPending()
        {
            UIVkFriends friends = OpenVkFriends(45);
            // The first scroll starts a page request. The in-game list's reply must not clear it,
            // so the second scroll adds nothing and exactly two pages, 40 rows, load.
            friends.OnNotGameGridValueChanges(Vector2.zero);
            // The in-game list's reply arrives while the next not-in-game page is still on its way.
            typeof(UIVkFriends).GetMethod("Vk_OnAlreadyInGameListFriendsComplete", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(friends, new object[] { new List<VkProfile>(), 1 });
            friends.OnNotGameGridValueChanges(Vector2.zero);
            Scene.Wait(0.1f);
            Assert.Equal(Enumerable.Range(0, 40).Select(i => "Friend " + i), Rows(friends, "NotGameFriendsPanel").Select(Name));
        }

        [Fact]
        public void MapFindsItsWordsAfterAServerRead()
        {
            string url = StartServer();
            VkStandIn.LocalAccount = Player;
            StartGame(url);
            Tap("UIGDPR.ClickAccept");
            Scene.Resources.LevelManager.SetWordScore(1, 40);
            Scene.Resources.LevelManager.SetAvailableNextWord(1);
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
            Tap("UIController.ClickVkLogin");
            // The first login registers the player on the server. Logging out and in again reads
            // the profile back, after which level 2 must still start with Words[1].
            Until(() => server.VkUsers.ContainsKey("1001"));
            Tap("UIController.ClickVkLogout");
            Tap("UIController.ClickVkLogin");
            Until(() => !Vk.IsLoading && Vk.IsAuthorized);
            Assert.True(Scene.TapMap(2));
            Scene.Wait(1f);
            Tap("UIController.ClickPlayGame", "0");
            Scene.Wait(2f);
            Assert.Equal(GameProcess.Active, Scene.Resources.Process);
            Assert.Equal(Scene.Resources.LevelManager.Words[1].WordId, Scene.Field.CurrentWord.WordId);
        }

        [Fact]
        public void ProgressOnTheServerComesBackInAFreshGame()
        {
            string url = StartServer();
            VkStandIn.LocalAccount = Player;
            StartGame(url);
            Tap("UIController.ClickVkLogin");
            Until(() => !Vk.IsLoading);
            Scene.Resources.TotalMoney = 777;
            TapDeveloperTool("ClickOpenAllWords");
            // Waits until the server holds the money as the string "777" before quitting, so the
            // upload has finished.
            Until(() => server.VkUsers.TryGetValue("1001", out var user) && user["totalMoney"] == "777");
            Scene.Quit();

            // A fresh prefs file with a unique name starts a game with no local progress against
            // the same server. The finally block deletes it even when an assertion fails.
            string otherPrefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                Scene = GameScene.Start(otherPrefs, url);
                Assert.Equal(0, Scene.Resources.TotalMoney);
                Tap("UIController.ClickVkLogin");
                // Money and the 90th word's score of 500 come back only after login.
                Until(() => Scene.Resources.TotalMoney == 777);
                Assert.Equal(500, Scene.Resources.LevelManager.Words[89].Score);
            }
            finally
            {
                File.Delete(otherPrefs);
            }
        }

        [Fact]
        public void AProfileKeepsItsMoneyThroughItsJson()
        {
            VkProfile read = new VkProfile();
            read.Deserialize(new VkProfile { VkId = "1001", TotalMoney = 777 }.Serialize());
            Assert.Equal(777, read.TotalMoney);
        }

        [Fact]
        public void TheGameDoesNotApplyAnAnswerTheServerRefuses()
        {
            // The server is started with another salt and given 999 money for the player. The
            // game's own 5 must stay after login.
            string url = StartServer("OTHER_SALT");
            server.VkUsers["1001"] = new Dictionary<string, string> { { "totalMoney", "999" } };
            VkStandIn.LocalAccount = Player;
            StartGame(url);
            Scene.Resources.TotalMoney = 5;
            Tap("UIController.ClickVkLogin");
            Until(() => !Vk.IsLoading);
            Assert.Equal(5, Scene.Resources.TotalMoney);
        }

        [Theory]
        [InlineData("ad-123", NetworkReachability.ReachableViaLocalAreaNetwork, true, true)]
        [InlineData("ad-123", NetworkReachability.NotReachable, true, false)]
        [InlineData(null, NetworkReachability.ReachableViaLocalAreaNetwork, true, false)]
        [InlineData("ad-123", NetworkReachability.ReachableViaLocalAreaNetwork, false, false)]
        public void AdIdIsPostedTenSecondsAfterStartWhenOnline(string adId, NetworkReachability reachability, bool tracking, bool posted)
        {
            // Only the case with an ad id, a network and tracking enabled posts. The other cases
            // must stay empty even 300 ms later.
            StartGame(StartServer());
            Application.AdvertisingId = adId;
            Application.AdTrackingEnabled = tracking;
            Application.SetInternetReachability(reachability);
            // No request has reached the server after 8.5 seconds of scene time. The sleep gives a
            // request time to land before the check.
            Scene.Wait(8.5f);
            Thread.Sleep(200);
            Assert.Empty(server.Tracked);
            Scene.Wait(1f);
            if (!posted)
            {
                Thread.Sleep(300);
                Assert.Empty(server.Tracked);
                return;
            }
            Until(() => server.Tracked.Count == 1);
            // The one post carries the ad id and the game_name field.
            Assert.Equal(adId, server.Tracked[0]["ad_id"]);
            Assert.Equal("wordycatplus", server.Tracked[0]["game_name"]);
        }

        [Fact]
        public void PlayTimeCountsEachSecondAndTheCloudSwitchIsSaved()
        {
            StartGame();
            // The scene counts one unit per second of play, so five seconds add 5 to the saved
            // total.
            int before = PlayerPrefs.GetInt("A_TOTAL_GAME_TIME");
            Scene.Wait(5f);
            Assert.Equal(before + 5, PlayerPrefs.GetInt("A_TOTAL_GAME_TIME"));
            Tap("UIController.ClickSettingsPanel");
            Scene.Wait(1f);
            // The switch is turned off through the settings panel. After Restart it must still be
            // off, and the play time must not have been lost.
            Tap("iCloudBehaviour.IsCloudEnable", "false");
            Restart();
            Assert.False(Scene.Get<iCloudBehaviour>().IsCloudEnable);
            Assert.True(PlayerPrefs.GetInt("A_TOTAL_GAME_TIME") >= before + 5);
        }
    }
}
