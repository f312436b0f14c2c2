/*
 * Contract for a social network backend covering SDK setup, login and logout, friend lists,
 * invites, group joining and feed sharing. Every method returns void, so outcomes reach callers
 * only through the state properties and the events, such as OnInitSDK's flag or
 * OnAuthorizationFailed's integer code.
 */
using System;
using UnityEngine;

namespace net.priririx.words {
	public interface ISocialNetwork {
		
		void InitSDK();

		void Login();

		void Logout();

		void AutoLogin();
		
		void OfflineLogin();

		void RequestPublishPerm();

		void PutInfo();

		void PopInfo();

		void InviteFriends();

		void InviteFriend(long friendId, object[] data);

		void GetFriendList(bool isAlreadyInGame, int count, int offset);

		void JoinGroup(long groupId);

		void ShareToFeed(string spriteName);

		bool IsLoading { get; }

		bool IsAuthorized { get; }
		bool IsIssetAccessToken { get; }

		/// <summary>
		/// Typed as object, so callers must cast it to the implementation's own profile type to
		/// read it.
		/// </summary>
		object Profile { get; }

		bool IsAllowShareToFeed { get; set; }

		bool IsHavePublishPerm { get; }

		event Action OnLoginGame;

		event Action OnLogoutGame;

		event Action<Sprite> OnPlayerAvatarDownloadComplete;

		event Action<int> OnAuthorizationFailed;

		event Action<bool> OnInitSDK;

		event Action<long> OnJoinGroupComplete;

		event Action<object, int> OnInviteListFriendsComplete;

		event Action<object, int> OnAlreadyInGameListFriendsComplete;

		event Action<object[]> OnInviteFriendComplete;

		event Action<object[]> OnInviteFriendFailed;
	}
}
