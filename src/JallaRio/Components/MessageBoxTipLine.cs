/*
 * Animates one floating text line with DOTween. Text, outline and shadow fade in over 0.1 s, hold
 * for 1.5 s, then fade out, after which Completed lets the owner reuse the line. MoveUp shifts the
 * line up by its text height.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts.Helper;

namespace JallaRio.Components
{
	[RequireComponent(typeof(Text))]
	[RequireComponent(typeof(Outline))]
	[RequireComponent(typeof(Shadow))]
	public class MessageBoxTipLine : MonoBehaviour
	{
		private const float StayDuration = 1.5f;
		private static readonly Color InitColor = new Color(1, 1, 1, 0);
		private static readonly Color InitOutlineColor = new Color(0, 0, 0, 0);
		private Text _textComponent;
		private RectTransform _rect;
		private Outline _outline;
		private Shadow _shadow;
		private const float InDuration = 0.1f;
		private const float OutDuration = 0.9f;
		/// <summary>
		/// Starts with an empty handler, so Completed can be raised even when nothing subscribed.
		/// </summary>
		public event Action<MessageBoxTipLine> Completed = a => { };

		void Awake()
		{
			_textComponent = GetComponent<Text>();
			_rect = GetComponent<RectTransform>();
			_outline = GetComponent<Outline>();
			_shadow = GetComponent<Shadow>();
		}

		public void Show(string message)
		{
			// Resets the position and makes every color transparent, so a reused line starts
			// hidden at its origin before fading in.
			_rect.anchoredPosition = Vector2.zero;
			_textComponent.text = message;
			_textComponent.color = InitColor;
			_outline.effectColor = InitOutlineColor;
			_shadow.effectColor = InitOutlineColor;

			DoAnimation();
		}

		public void DoAnimation()
		{
			_outline.DOFade(1, InDuration);
			_shadow.DOFade(1, InDuration);
			_textComponent.DOFade(1, InDuration)
						  .OnComplete(() =>
						  {
						  _textComponent.DOFade(0, OutDuration)
										.SetDelay(StayDuration)
										.OnComplete(() => { Completed(this); });
						  // Outline and shadow fade out in 0.225 s (0.9 × 0.25), faster than the
						  // text's 0.9 s. Completed fires only after the text fade ends.
						  _outline.DOFade(0, OutDuration*0.25f)
								  .SetDelay(StayDuration);
						  _shadow.DOFade(0, OutDuration*0.25f)
								 .SetDelay(StayDuration);
						  });
		}

		public void MoveUp()
		{
			// Tweens from the current position, so each newer tip lifts this line one more text
			// height.
			_rect.DOAnchorPosY(_rect.anchoredPosition.y + _textComponent.preferredHeight, InDuration);
		}
	}
}
