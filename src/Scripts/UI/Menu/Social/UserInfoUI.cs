/*
 * Shows the player's own ID in encoded form for copying, and takes a pasted ID to send a friend
 * request. InviteButtonClicked runs local checks and shows a message for the first one that fails.
 * Only when all pass does InviteButtonCoroutine decode the input, query the user and send the
 * request. The result is reported through UserInfoUIInvitedCallback.
 */
using UnityEngine;
using System.Collections;
using Parse;

public class UserInfoUI : UIBase 
{
	public tk2dTextMesh m_userIdLabel;
	public tk2dTextMesh m_copyLabel;
	public tk2dUITextInput m_textInput;

	public delegate void UserInfoUIDelegate(ParseObject request);

	public event UserInfoUIDelegate UserInfoUIInvitedCallback;

	private PopupFriendUI m_controller;

	/// <summary>
	/// The label holds the encoded ID, so the copy button puts that form on the clipboard; the copy
	/// label goes back to its uncopied text.
	/// </summary>
	public void SetUserId(string id)
	{
		m_userIdLabel.text = ParseUtils.GetEncryptedUserId(id);
		SetIsCopied(false);
	}

	public void SetMenuController(PopupFriendUI controller)
	{
		m_controller = controller;
	}

	private void SetIsCopied(bool value)
	{
		if (value)
		{
			m_copyLabel.text = Language.Get("ui_copied");
		}
		else
		{
			m_copyLabel.text = Language.Get("ui_copy");
		}
	}

	public void CopyButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		SetIsCopied(true);
		UniPasteBoard.SetClipBoardString(m_userIdLabel.text);
	}

	public void PasteButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		m_textInput.Text = UniPasteBoard.GetClipBoardString();
	}

	public void InviteButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		bool showMessage = false;
		string showMessageKey = string.Empty;

		// The checks run in this order: friend cap, own ID, already invited, already a friend. The
		// first failure picks the message key, and no coroutine starts.
		if (!FriendManager.Instance.IsMaxFriendCount())
		{
			if (!ParseManager.Instance.GetUserId().Equals(m_textInput.Text)) 
			{
				if (!FriendManager.Instance.IsUserInvited(m_textInput.Text))
				{
					if (!FriendManager.Instance.IsUserInFriendList(m_textInput.Text))
					{
						StartCoroutine(InviteButtonCoroutine());
					}
					else
					{
						showMessage = true;
						showMessageKey = "msg_friend_in_list";
						Debug.Log("User is already in your friendlist!");
					}
				}
				else
				{
					showMessage = true;
					showMessageKey = "msg_friend_invited";
					Debug.Log("User has been invited before!");
				}
			}
			else
			{
				showMessage = true;
				showMessageKey = "msg_friend_own";
				Debug.Log("Cannot invite yourself!");
			}
		}
		else
		{
			showMessage = true;
			showMessageKey = "msg_max_friends";
			Debug.Log("MAX FRIENDS");
		}

		if (showMessage)
		{
			m_controller.Manager.ShowBasicMessagePopup(Language.Get(showMessageKey, "Message"), null, true, false);
		}
	}

	private IEnumerator InviteButtonCoroutine()
	{
		m_controller.ShowProgressUI();

		ParseQueryUserResult r = new ParseQueryUserResult();
		// The input is decoded with GetDescryptedUserId before the query, since the user sees and
		// pastes the encoded form.
		string userId = ParseUtils.GetDescryptedUserId(m_textInput.Text);
		StartCoroutine(ParseManager.Instance.QueryUserById(userId, r));

		while (!r.IsCompleted)
		{
			yield return null;
		}

		// The callback gets null when the query fails or finds no user, and gets the created
		// request on success; a failed send fires no callback.
		if (r.Success)
		{
			if (r.User != null)
			{
				ParseResult r2 = new ParseResult();
				ParseObject friendRequest = ParseUtils.CreateNewFriendRequest(r.User);
				StartCoroutine(ParseManager.Instance.SendFriendRequest(r2, friendRequest, r.User));

				while (!r2.IsCompleted)
				{
					yield return null;
				}

				m_controller.HideProgressUI();

				if (r2.Success)
				{
					if (UserInfoUIInvitedCallback != null)
					{
						UserInfoUIInvitedCallback(friendRequest);
					}
					Debug.Log("Friend request sent to " + ParseUtils.GetUserName(r.User));
				}
				else
				{
					Debug.Log("Error sending friend request!");
				}
			}
			else
			{
				m_controller.Manager.ShowBasicMessagePopup(Language.Get("msg_friend_not_found", "Message"), null, true, false);

				if (UserInfoUIInvitedCallback != null)
				{
					UserInfoUIInvitedCallback(null);
				}

				m_controller.HideProgressUI();
			}
		}
		else
		{
			if (UserInfoUIInvitedCallback != null)
			{
				UserInfoUIInvitedCallback(null);
			}

			m_controller.HideProgressUI();
		}
	}
}
