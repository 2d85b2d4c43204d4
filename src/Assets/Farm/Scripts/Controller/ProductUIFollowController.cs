/*
 * Positions and animates one floating icon for a finished product above its building on the UI
 * canvas. Initialize binds it to the building and picks up that building's ProducingListController
 * or MineController. Each frame, Update re-projects the building and rescales when the camera
 * distance changes. The owner's layout sets OffsetX and applies it through RefreshPosition. The
 * icon flagged IsFirstOne is drawn 1.2 times larger and destroys itself when its Touch animation
 * ends.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Components;
using Language;


using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Controller
{
	public class ProductUIFollowController : MonoBehaviour
	{
		private float _currentDistance;
		private float _yOffset;
		private float originalSacle;
		/// <summary>
		/// Shared by all icons. -999 means not yet measured, and the first Initialize replaces it
		/// with the Touch clip length, or 0 if there is no such clip. Collect uses it as a delay.
		/// </summary>
		[HideInInspector]
		public static float TouchAnimationLength = -999f;

		/// <summary>
		/// Once the building is destroyed this compares equal to null and Update removes the icon.
		/// </summary>
		private Transform _builidingTransform;

		public float OffsetX;
		public Image IconImage;

		[HideInInspector]
		public int ProductId;
		[HideInInspector]
		public Animator UiAnimator;

		public bool IsFirstOne;

		private ProducingListController _producingListController;
		private MineController _mineController;
		/// <summary>
		/// Last projected building position, so Update only moves the icon when it changes.
		/// </summary>
		private Vector2 _currentPos;

		/// <summary>
		/// Call after parenting to the canvas. Vertical offset at distance 77: 21/112*50 = 9.375,
		/// so 40.625 scaled by Screen.height/720. At the clamp of 98 it is 31.25. Below 56,
		/// distance 40 gives 66.
		/// </summary>
		public void Initialize(Transform building)
		{
			UiAnimator = GetComponent<Animator>();
			if(TouchAnimationLength == -999f)
			{
				TouchAnimationLength = 0f;
				foreach (var item in UiAnimator.runtimeAnimatorController.animationClips)
				{
					if(item.name != "Touch")
						continue;
					TouchAnimationLength = item.length;
					break;
				}
			}
			_builidingTransform = building;
			_producingListController = building.GetComponent<ProducingListController>();
			_mineController = building.GetComponent<MineController>();
			_currentDistance = TouchController.Init.Distance;
			if (_currentDistance >= 56f) 
			{
				if (_currentDistance > 98f)
					_currentDistance = 98f;
				_yOffset = (50f - ((_currentDistance - 56f) / 112f) * 50f) * Screen.height/720f;
			}
			else
			{
				_yOffset = (50f + (56f - _currentDistance)) * Screen.height/720f;
			}

			// Projects the building to screen space, moves the origin to the screen centre,
			// converts to canvas units with MainCanvas.Scale, then scales by 1.05.
			Vector2 localPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _builidingTransform.position) 
				+ new Vector2(Screen.width, Screen.height) * -0.5f; 
			localPos /= MainCanvas.Scale;
			localPos *= 1.05f;
			_currentPos = localPos;
			transform.rectTransform().anchoredPosition = localPos + new Vector2(OffsetX, _yOffset);

			originalSacle = Screen.width / 1280f;
		}

		/// <summary>
		/// At distance 77 the scale is 1 - 0.25 = 0.75, or 0.9 for the head; at 98 it is 0.5 or
		/// 0.6. Below 56, distance 28 gives 1.5, or 1.8 for the head.
		/// </summary>
		public void InitializeScale()
		{
			_currentDistance = TouchController.Init.Distance;
			if (_currentDistance >= 56f)
			{
				if (_currentDistance > 98f)
					_currentDistance = 98f;
				if(IsFirstOne)
				{
					transform.localScale = new Vector3((1f- ((_currentDistance-56f)/84f))*1.2f,  (1f- ((_currentDistance-56f)/84f))*1.2f, 1f);
				}
				else
				{
					transform.localScale = new Vector3((1f- ((_currentDistance-56f)/84f)),  (1f- ((_currentDistance-56f)/84f)), 1f);
				}
			}
			else
			{
				if(IsFirstOne)
				{
					transform.localScale = new Vector3((((56f-_currentDistance)/56f) + 1f)*1.2f,  (((56f-_currentDistance)/56f) + 1f)*1.2f, 1f);
				}
				else
				{
					transform.localScale = new Vector3(((56f-_currentDistance)/56f) + 1f,  ((56f-_currentDistance)/56f) + 1f, 1f);
				}
			}
		}

		/// <summary>
		/// Recomputes projection and vertical offset, then applies the OffsetX just set by the
		/// owner's layout.
		/// </summary>
		public void RefreshPosition()
		{
			Vector2 localPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _builidingTransform.position) 
				+ new Vector2(Screen.width, Screen.height) * -0.5f; 
			localPos /= MainCanvas.Scale;
			localPos *= 1.05f;
			_currentPos = localPos;
			_currentDistance = TouchController.Init.Distance;
			if (_currentDistance >= 56f)
			{
				if (_currentDistance > 98f)
					_currentDistance = 98f;
				_yOffset = (50f - ((_currentDistance - 56f) / 112f) * 50f) * Screen.height/720f;
			}
			else
			{
				_yOffset = (50f + (56f - _currentDistance)) * Screen.height/720f;
			}
			transform.rectTransform().anchoredPosition = localPos + new Vector2(OffsetX, _yOffset);
		}

		/// <summary>
		/// Ignored in edit mode. Collect always takes the head item, whichever icon is clicked, but
		/// the barn space check uses this icon's ProductId. For mines, ProductId -1 skips the space
		/// check.
		/// </summary>
		public void OnClick()
		{
			if (GameDataManager.GameMode == GameMode.Edit)
			{
				return;
			}
			if (_producingListController != null)
			{
				if(_producingListController.ProductCompletedList.Count>0)
				{
					if (GameDataManager.GetAvailableCapacity(ProductId) >= ConfigModel.GoodsConfigs[ProductId].HarvestAmount[0])
						_producingListController.Collect();
					else
						MessageBox.Show(LanguageService.GetFromFile("UI", "BarnFull", "You need upgrade your barn."));
				}
			}
			else
			{
				if (_mineController != null)
				{
					if(_mineController.ProductCompletedList.Count>0)
					{
						if(ProductId == -1)
						{
							_mineController.Collect();
							return;
						}
						if (GameDataManager.GetAvailableCapacity(ProductId) >= ConfigModel.GoodsConfigs[ProductId].HarvestAmount[0])
							_mineController.Collect();
						else
							MessageBox.Show(LanguageService.GetFromFile("UI", "BarnFull", "You need upgrade your barn."));
					}
				}
			}
		}

		public void PlayCollectionAnimation()
		{
			SectorMenuController.Hide();
		}

		private void Update()
		{
			if (GameDataManager.VisitorMode)
				return;
			
			if(_builidingTransform == null)
			{
				Debug.Log("Destroy");
				Destroy(gameObject); // destory this Game Object
				return;
			}

			Vector2 localPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _builidingTransform.position) 
				+ new Vector2(Screen.width, Screen.height) * -0.5f; 
			localPos /= MainCanvas.Scale;
			localPos *= 1.05f;
			
			if(localPos != _currentPos)
			{
				_currentPos = localPos;
				transform.rectTransform().anchoredPosition = localPos + new Vector2(OffsetX, _yOffset);
			}

			float distance = TouchController.Init.Distance;
			// Reacts to changes over 0.01, finer than the 0.1 threshold the factory uses for
			// spacing.
			if (Mathf.Abs(distance - _currentDistance) > 0.01f)
			{
				_currentDistance = TouchController.Init.Distance;

				if (_currentDistance >= 56f)
				{
					if (_currentDistance > 98f)
						_currentDistance = 98f;
					if(IsFirstOne)
					{
						transform.localScale = new Vector3((1f- ((_currentDistance-56f)/84f))*1.2f,  (1f- ((_currentDistance-56f)/84f))*1.2f, 1f);
					}
					else
					{
						transform.localScale = new Vector3((1f- ((_currentDistance-56f)/84f)), (1f- ((_currentDistance-56f)/84f)), 1f);
					}
					_yOffset = (50f - ((_currentDistance - 56f) / 112f) * 50f) * Screen.height/720f;
				}
				else
				{
					if(IsFirstOne)
					{
						transform.localScale = new Vector3((((56f-_currentDistance)/56f) + 1f)*1.2f,  (((56f-_currentDistance)/56f) + 1f)*1.2f, 1f);
					}
					else
					{
						transform.localScale = new Vector3(((56f-_currentDistance)/56f) + 1f,  ((56f-_currentDistance)/56f) + 1f, 1f);
					}
					_yOffset = (50f + (56f - _currentDistance)) * Screen.height/720f;
				}

				
				transform.rectTransform().anchoredPosition = localPos + new Vector2(OffsetX, _yOffset);

			}
			// Only the head icon watches for the end of Touch; above 0.99 normalized time it hides
			// the sector menu and destroys itself.
			if(IsFirstOne && UiAnimator != null)
			{
				if(UiAnimator.GetCurrentAnimatorStateInfo(0).IsName("Touch"))
				{
					if(UiAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime>0.99f)
					{
						UiAnimator.Play("Idle");
						PlayCollectionAnimation();
						Destroy(gameObject);
					}
				}
			}
		}
	}
}
