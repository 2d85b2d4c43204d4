/*
 * Drives a filled Image from 0 toward 1 each frame and raises Completed at the end of the frame
 * where it reaches full. Setup picks sprites, colors and fill direction, then calls Reset.
 * ProgressTo sets a higher target. Update approaches that target at a rate proportional to the
 * remaining distance, except the final move to 1, which runs at a fixed speed over 0.2 s.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

namespace JallaRio.Components
{
	public class ProgressBar : MonoBehaviour
	{
		public enum ProgressBarStyle
		{
			LeftToRight,
			RightToLeft,
			Clockwise,
			CounterClockwise,
			BottomToUp,
			UpToBottom,
		}

		public Image Background;
		public Image Bar;
		public event Action Completed = () => { };

		private float _startValue;
		private float _toValue;
		private float _toValueDuration;
		private float _currentValue;
		/// <summary>
		/// Once set, Update does nothing more until Reset clears it, so Completed fires once per
		/// fill.
		/// </summary>
		private bool _completed;
		private bool _theEnd;
		private float _fixedStep;

		void Update()
		{
			if (_completed)
				return;

			// With a positive duration, each frame moves by (remaining / duration) per second, so
			// the bar slows as it nears a target below 1. For example, going from 0 to 0.5 with
			// duration 1 starts at 0.5 per second.
			if (_toValueDuration.GreaterThan(0))
			{
				if (_theEnd)
				{
					// A constant speed, so the bar really arrives at 1. It may overshoot slightly,
					// but the fill is clamped.
					_currentValue += (_fixedStep * Time.smoothDeltaTime);
				}
				else
				{
					var moveDelta = (_toValue - _currentValue)/_toValueDuration;
					_currentValue += (moveDelta*Time.smoothDeltaTime);
				}
			}
			else
			{
				// A zero duration jumps straight to the target.
				_currentValue = _toValue;
			}
			Bar.fillAmount = Mathf.Clamp(_currentValue, 0.0f, 1f);

			// Defers the event to the end of the frame through DelayComplete, after this frame's
			// fill is drawn.
			if (_currentValue.GreaterThanOrEquals(1))
			{
				_completed = true;
				StartCoroutine(DelayComplete());
			}
		}

		public void Setup(Sprite background, Sprite bar, ProgressBarStyle style = ProgressBarStyle.LeftToRight, float startValue = 0)
		{
			Setup(background, Color.white, bar, Color.white, style, startValue);
		}

		public void Setup(Sprite background, Color backgroundColor, Sprite bar, Color barColor, ProgressBarStyle style = ProgressBarStyle.LeftToRight, float startValue = 0)
		{
			Background.sprite = background;
			Background.color = backgroundColor;

			Bar.sprite = bar;
			Bar.color = barColor;
			Bar.type = Image.Type.Filled;

			switch (style)
			{
				case ProgressBarStyle.LeftToRight:
					Bar.fillMethod = Image.FillMethod.Horizontal;
					Bar.fillOrigin = (int)Image.OriginHorizontal.Left;
					break;
				case ProgressBarStyle.RightToLeft:
					Bar.fillMethod = Image.FillMethod.Horizontal;
					Bar.fillOrigin = (int)Image.OriginHorizontal.Right;
					break;
				case ProgressBarStyle.BottomToUp:
					Bar.fillMethod = Image.FillMethod.Vertical;
					Bar.fillOrigin = (int)Image.OriginVertical.Bottom;
					break;
				case ProgressBarStyle.UpToBottom:
					Bar.fillMethod = Image.FillMethod.Vertical;
					Bar.fillOrigin = (int)Image.OriginVertical.Top;
					break;
				case ProgressBarStyle.Clockwise:
					Bar.fillMethod = Image.FillMethod.Radial360;
					Bar.fillOrigin = (int)Image.Origin360.Left;
					Bar.fillClockwise = true;
					break;
				case ProgressBarStyle.CounterClockwise:
					Bar.fillMethod = Image.FillMethod.Radial360;
					Bar.fillOrigin = (int)Image.Origin360.Left;
					Bar.fillClockwise = false;
					break;
			}
			// Only the displayed fill uses _startValue. _currentValue restarts at 0, and the next
			// Update sets the fill from it.
			_startValue = startValue;

			Reset();
		}

		public void Reset()
		{
			_toValue = 0f;
			_toValueDuration = 0f;
			_currentValue = 0f;
			_completed = false;
			_theEnd = false;
			_fixedStep = 0;
			Bar.fillAmount = _startValue;
		}

		public void ProgressTo(float value, float duration = 0)
		{
			// Clamps the target to 0..1 and accepts only increases, so the bar never moves
			// backward until Reset.
			value = Mathf.Clamp(value, 0f, 1f);
			if (value.LessThanOrEquals(_toValue))
				return;

			// Reactivates a hidden bar, because Update would not run while it is inactive.
			if (!gameObject.activeSelf)
				Show();

			_toValue = value;
			// Reaching 1 ignores the given duration. _fixedStep covers what is left in 0.2 s, so a
			// current value of 0.6 gives a step of 2 per second.
			if (_toValue.Equals(1f))
			{
				_theEnd = true;
				_toValueDuration = 0.2f;
				_fixedStep = (_toValue - _currentValue) / _toValueDuration;
			}
			else
			{
				_toValueDuration = duration;
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		private IEnumerator DelayComplete()
		{
			yield return new WaitForEndOfFrame();
			Completed();
		}
	}
}
