/*
 * Turns touch input into a horizontal-only virtual stick and forwards jump button presses as
 * controller events. A press records its pointer id and start position and shows the stick there.
 * Drags from that pointer move the knob, and releasing it hides the stick again.
 * PointerTiltForMove reads the horizontal offset as a value between -1 and 1. Pointer positions
 * are scaled from screen pixels to the reference resolution passed to Initialize, so Initialize
 * has to run before input arrives.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RenmeTra.UI;

namespace Milarel.UI.RunScene.Controller
{
	public class PadController : CommonUIBase, IPointerDownHandler, IPointerUpHandler, IDragHandler
	{
		public enum ControllEventTypes
		{
			BeginUp,
			FinishUp,
		}
		/// <summary>
		/// Raised with BeginUp when the jump button goes down and with FinishUp when it goes up;
		/// subscribers are cleared on destroy.
		/// </summary>
		public event Action<ControllEventTypes> OnControllEvent;

		[SerializeField]
		private float moveControllerRadius;
		[SerializeField]
		private RectTransform moveController;
		[SerializeField]
		private RectTransform movePointer;
		[SerializeField]
		private JumpButtonInController jumpButtn;

		private bool initialized;
		/// <summary>
		/// Id of the pointer that started the current move; up and drag events from other pointers
		/// are ignored.
		/// </summary>
		private int beginPointerId;
		private Vector2 beginMovePosition;
		private Vector2 currentMovePosition;
		/// <summary>
		/// Per-axis ratio of reference resolution to actual screen size, set once in Initialize.
		/// </summary>
		private Vector2 screenPositionRate;
		private bool nowMoving;
		public bool NowMoving
		{
			get
			{
				return nowMoving;
			}
		}
		/// <summary>
		/// Clears only the moving flag; the stick stays visible and beginPointerId is kept.
		/// </summary>
		public void StopMoving()
		{
			nowMoving = false;
		}

		public float PointerTiltForMove
		{
			get
			{
				float value = 0;

				if (nowMoving)
				{
					// Horizontal offset divided by the radius, then clamped. With radius 100, an
					// offset of 150 gives 1.5, which is clamped to 1, and an offset of -40 gives
					// -0.4. Vertical movement does not count, and the result is 0 while not
					// moving.
					value = (currentMovePosition - beginMovePosition).x / moveControllerRadius;
					if (value < -1)
					{
						value = -1;
					}
					else if (value > 1)
					{
						value = 1;
					}
				}

				return value;
			}
		}

		public void Initialize(Vector2 screenReferenceResolution)
		{
			// Guard so a second call does not subscribe to the jump button twice.
			if (initialized)
			{
				return;
			}

			// For example, a reference width of 1080 on a 2160-pixel screen gives a rate of 0.5,
			// so screen x 1000 maps to 500.
			screenPositionRate = new Vector2(screenReferenceResolution.x / Screen.width, screenReferenceResolution.y / Screen.height);

			// Anchors at the parent's bottom-left, so anchoredPosition is measured from the same
			// origin as pointer screen positions.
			moveController.anchorMax = Vector2.zero;
			moveController.anchorMin = Vector2.zero;

			jumpButtn.OnButtonEvent += OnTapJumpButton;

			HideMoveController();
			initialized = true;
		}

		public void Reset()
		{
			nowMoving = false;
		}

		private void OnTapJumpButton(JumpButtonInController.EventTypes eventType)
		{
			switch (eventType)
			{
				case JumpButtonInController.EventTypes.Up:
					SendControllEvent(ControllEventTypes.FinishUp);
					break;
				case JumpButtonInController.EventTypes.Down:
					SendControllEvent(ControllEventTypes.BeginUp);
					break;
			}
		}

		private Vector2 ScreenPositionToScreenResolutionPosition(Vector2 screenPosition)
		{
			return new Vector2(screenPosition.x * screenPositionRate.x, screenPosition.y * screenPositionRate.y);
		}
		public void OnPointerDown(PointerEventData eventData)
		{
			// A second finger cannot take over while a move is already active.
			if (nowMoving)
			{
				return;
			}
			nowMoving = true;
			beginPointerId = eventData.pointerId;

			beginMovePosition = ScreenPositionToScreenResolutionPosition(eventData.position);
			currentMovePosition = ScreenPositionToScreenResolutionPosition(eventData.position);

			ShowMoveController(currentMovePosition);
			AdjustMovePointerPosition(currentMovePosition, beginMovePosition);
		}


		public void OnPointerUp(PointerEventData eventData)
		{
			// Only the pointer that began the move can end it.
			if (beginPointerId != eventData.pointerId)
			{
				return;
			}


			nowMoving = false;
			beginMovePosition = Vector2.zero;
			currentMovePosition = Vector2.zero;
			HideMoveController();
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (beginPointerId != eventData.pointerId)
			{
				return;
			}

			currentMovePosition = ScreenPositionToScreenResolutionPosition(eventData.position);
			AdjustMovePointerPosition(currentMovePosition, beginMovePosition);
		}

		/// <summary>
		/// Clamps the knob offset to the radius using the full 2D distance, then drops y. With
		/// radius 100, a drag of (300, 400) has distance 500 and is scaled by 0.2 to (60, 80), so
		/// the knob ends at x 60.
		/// </summary>
		private void AdjustMovePointerPosition(Vector2 position, Vector2 beginPosition)
		{
			Vector2 moveDistance;

			var distance = Vector2.Distance(beginPosition, position);

			if (distance <= moveControllerRadius)
			{
				moveDistance = position - beginPosition;
			}
			else
			{
				moveDistance = (position - beginPosition) * (moveControllerRadius / distance);
			}
			moveDistance.y = 0;

			movePointer.anchoredPosition = moveDistance;
		}

		/// <summary>
		/// Places the stick at the press point; the public overload below only shows it where it
		/// already is.
		/// </summary>
		private void ShowMoveController(Vector2 screenPosition)
		{
			moveController.anchoredPosition = screenPosition;

			moveController.gameObject.SetActive(true);
		}

		public void ShowMoveController()
		{
			moveController.gameObject.SetActive(true);
		}

		public void HideMoveController()
		{
			moveController.gameObject.SetActive(false);
		}

		private void SendControllEvent(ControllEventTypes type)
		{
			if (OnControllEvent != null)
			{
				OnControllEvent(type);
			}
		}

		protected override void OnAwakeUI()
		{
			base.OnAwakeUI();
		}

		protected override void Update()
		{
			base.Update();
		}


		/// <summary>
		/// Unsubscribes from the jump button and drops outside subscribers so neither side keeps
		/// references after destroy.
		/// </summary>
		override protected void OnDestroyUI()
		{
			base.OnDestroyUI();
			jumpButtn.OnButtonEvent -= OnTapJumpButton;

			OnControllEvent = null;
		}
	}
}
