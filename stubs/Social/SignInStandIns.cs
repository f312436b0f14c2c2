// Plain stand-ins for the Facebook and VK sign-in SDKs (not the real SDKs): a login succeeds only for
// the local account the host or a test set, the friend lists are the ones they set (a request fails
// while nobody is logged in), invites are recorded. Callbacks run at once.
using System;
using System.Collections.Generic;

namespace SignIn
{
    /// <summary>A signed-in user or a friend.</summary>
    public class Account
    {
        public string Id;
        public string Name;
        public string Token;
    }

    /// <summary>One sign-in service; each derived class keeps its own static state.</summary>
    public abstract class SignInStandIn<T> where T : SignInStandIn<T>
    {
        /// <summary>Error code of a failed login.</summary>
        public const int LoginFailed = 1;

        /// <summary>The account a login succeeds for (host or test); null: every login fails.</summary>
        public static Account LocalAccount;
        public static List<Account> FriendsInGame = new List<Account>();
        public static List<Account> FriendsNotInGame = new List<Account>();
        /// <summary>Ids of the invited friends, in order.</summary>
        public static List<string> Invites = new List<string>();

        public static Account Current { get; private set; }

        /// <summary>Callback: the account, or null and the error code.</summary>
        public static void Login(Action<Account, int> callback)
        {
            Current = LocalAccount;
            callback(Current, Current == null ? LoginFailed : 0);
        }

        /// <summary>Login with a saved token: succeeds when it is the local account's token.</summary>
        public static void LoginWithToken(string token, Action<Account, int> callback)
        {
            Current = LocalAccount != null && LocalAccount.Token == token ? LocalAccount : null;
            callback(Current, Current == null ? LoginFailed : 0);
        }

        public static void Logout()
        {
            Current = null;
        }

        /// <summary>One page of a friend list and the list's total; a failure (null, 0) when nobody is logged in.</summary>
        public static void GetFriends(bool inGame, int offset, int count, Action<List<Account>, int> callback)
        {
            if (Current == null)
            {
                callback(null, 0);
                return;
            }
            List<Account> all = inGame ? FriendsInGame : FriendsNotInGame;
            int from = Math.Min(offset, all.Count);
            callback(all.GetRange(from, Math.Min(count, all.Count - from)), all.Count);
        }

        public static void Invite(string friendId, Action<bool> callback)
        {
            Invites.Add(friendId);
            callback(true);
        }

        /// <summary>Forgets everything (tests).</summary>
        public static void Reset()
        {
            LocalAccount = null;
            Current = null;
            FriendsInGame.Clear();
            FriendsNotInGame.Clear();
            Invites.Clear();
        }
    }

    public class FacebookStandIn : SignInStandIn<FacebookStandIn>
    {
    }

    public class VkStandIn : SignInStandIn<VkStandIn>
    {
    }
}
