/*
 * Shows two kinds of messages through static calls on one persistent instance: short tip lines
 * that fade out and stack upward, and a modal box with optional yes and no buttons. Tip lines come
 * from an idle and busy pool. Each new tip pushes the busy lines up, and a finished line returns
 * to idle through its Completed event. An identical tip repeated within 1.5 seconds is dropped.
 * Achievement popups are passed on to ObtainedAchievementMsgController.
 */
using System;
using System.Collections.Generic;
using JallaRio.Controllers;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;
using Time = UnityEngine.Time;

namespace JallaRio.Components
{
	public class MessageBox : MonoBehaviour
	{
		public class MessageBoxOption
		{
			public string Title;
			public Action Action;
		}

		public MessageBoxTipLine MessageBoxTipLineGo;
		public Transform MessageBoxTipLineContainer;

		public GameObject Box;
		public Text Message;
		public Button BtnYes;
		public Button BtnNo;

		public ObtainedAchievementMsgController ObtainedAchievement;

		/// <summary>
		/// Set in Awake. Every static entry point reaches it through GetInstace, which throws if no
		/// MessageBox has woken yet.
		/// </summary>
		private static MessageBox _instance;

		private MessageBoxOption _yesOption;
		private MessageBoxOption _noOption;

		/// <summary>
		/// Lines in the busy list are still on screen and are shifted up for each new tip. Lines in
		/// the idle list have finished fading and are reused first.
		/// </summary>
		private List<MessageBoxTipLine> _tipLineIdlePool;
		private List<MessageBoxTipLine> _tipLineBusyPool;

		/// <summary>
		/// Static, so duplicate suppression spans all calls, whichever scene they come from.
		/// </summary>
		private static float _lastMsgTime;
		private static string _lastMsg;

		private void Awake()
		{
			_instance = this;
			_tipLineIdlePool = new List<MessageBoxTipLine>();
			_tipLineBusyPool = new List<MessageBoxTipLine>();

			BtnYes.onClick.AddListener(ButtonYesClick);
			BtnNo.onClick.AddListener(ButtonNoClick);

			Box.SetActive(false);

			// Keeps the box, its pools and _instance alive across scene loads.
			DontDestroyOnLoad(gameObject);
		}

		public static void Show(string message)
		{
			// A tip is shown when more than 1.5 s have passed or the text differs. For example,
			// the same text 1.0 s later is dropped, while at 2.0 s it shows again.
			if ((Time.realtimeSinceStartup - _lastMsgTime).GreaterThan(1.5f)
				|| !message.Equals(_lastMsg))
			{
				_lastMsgTime = Time.realtimeSinceStartup;
				_lastMsg = message;
				GetInstace().GetTipLineFromPool().Show(message);
			}
		}

		/// <summary>
		/// Opens the modal box. A null option hides its button, so passing two nulls leaves the box
		/// with no button to close it.
		/// </summary>
		public static void Show(string message, MessageBoxOption yesOption, MessageBoxOption noOption = null)
		{
			GetInstace().InternalShow(message, yesOption, noOption);
		}

		public static void ShowAchieve(int achieveID, int level)
		{
			GetInstace().ObtainedAchievement.Show(achieveID,level);
		}

		private static MessageBox GetInstace()
		{
			if (_instance == null)
				throw new Exception("Add Messagebox prefab in LoadingScene");

			return _instance;
		}

		private MessageBoxTipLine GetTipLineFromPool()
		{
			// Moves every visible line up by its own text height first, so the new line, which
			// Show places at position zero, appears below the earlier ones.
			for (var i = 0; i < _tipLineBusyPool.Count; i++)
				_tipLineBusyPool[i].MoveUp();

			MessageBoxTipLine mmbtl;
			if (_tipLineIdlePool.Count > 0)
			{
				// Reuses the oldest idle line. Completed is subscribed only when a line is
				// created, so a pooled line never gets a second handler.
				mmbtl = _tipLineIdlePool[0];
				_tipLineIdlePool.RemoveAt(0);
				_tipLineBusyPool.Add(mmbtl);
			}
			else
			{
				mmbtl = Instantiate(MessageBoxTipLineGo);
				mmbtl.transform.SetParent(MessageBoxTipLineContainer);
				mmbtl.Completed += OnMessageBoxTipLineCompleted;
				_tipLineBusyPool.Add(mmbtl);
			}

			return mmbtl;
		}

		/// <summary>
		/// Called when a line's fade-out finishes, which moves it from busy to idle for reuse.
		/// </summary>
		private void OnMessageBoxTipLineCompleted(MessageBoxTipLine tpl)
		{
			_tipLineBusyPool.Remove(tpl);
			_tipLineIdlePool.Add(tpl);
		}

		private void InternalShow(string message, MessageBoxOption yesOption, MessageBoxOption noOption)
		{
			Message.text = message;
			_yesOption = yesOption;
			_noOption = noOption;
			if (yesOption != null)
			{
				BtnYes.GetComponentInChildren<Text>(true).text = yesOption.Title;
				BtnYes.gameObject.SetActive(true);
			}
			else
			{
				BtnYes.gameObject.SetActive(false);
			}
			if (noOption != null)
			{
				BtnNo.GetComponentInChildren<Text>(true).text = noOption.Title;
				BtnNo.gameObject.SetActive(true);
			}
			else
			{
				BtnNo.gameObject.SetActive(false);
			}
			Box.SetActive(true);
		}

		private void ButtonYesClick()
		{
			// Closing before running the action means an action that opens another dialog through
			// Show is not hidden straight away.
			Close();
			// The option or its action may be absent. In that case the click only closes the box.
			if (_yesOption != null && _yesOption.Action != null)
				_yesOption.Action();
		}

		private void ButtonNoClick()
		{
			Close();
			if (_noOption != null && _noOption.Action != null)
				_noOption.Action();
		}

		private void Close()
		{
			Box.SetActive(false);
		}
	}
}
