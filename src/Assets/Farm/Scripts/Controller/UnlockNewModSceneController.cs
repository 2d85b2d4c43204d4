/*
 * Popup offering to unlock a building for money. Activate stores the building id and a callback in
 * static fields, then asks the scene manager to show "UnlockNewModScene". On activation the panel
 * plays its open tween and Refresh reads the price, title and icon for that id. OnUnlockClick
 * spends the money, runs the callback once and closes; if the spend fails the popup stays open.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using UnityEngine;
using UnityEngine.UI;
using Language;
using JallaRio.Manager;

namespace Assets.Farm.Scripts.Controller
{
    public class UnlockNewModSceneController : BaseSceneController
    {
        public Text Title;
        public Text Cost;
        public Image BuildingImage;

        /// <summary>
        /// Static so Activate can set them before the popup instance exists; 0 makes Refresh skip
        /// everything.
        /// </summary>
        private static int _buildingId;
        private static System.Action _callBack;

        private int _cost;

        public Transform PanelTransform;

        protected override void OnActivated()
        {
            UiShowEffects();
            Refresh();
            base.OnActivated();
        }

        public void Refresh()
        {
            if (_buildingId != 0)
            {
                _cost = ConfigModel.BuildingConfigs[_buildingId].Price[0];
                Cost.text = _cost.ToString();
                Title.GetComponent<LanguageText>().SetText("Name", "building_" + _buildingId, string.Empty);
                // Ids 202 to 204 are remapped to 201 only after price and title are read, so they
                // share the icon of 201; the remap writes the static field itself.
                if (_buildingId > 200 && _buildingId < 205)
                {
                    _buildingId = 201;
                }
                BuildingImage.sprite = PrefabManager.AbInstantiate<Sprite>("BuildingIcon", "buildingIcon_" + _buildingId, "Icons/BuildingIcon/buildingIcon_" + _buildingId);
            }
        }

        public void OnCloseClick()
        {
            Close(false);
        }

        public void OnUnlockClick()
        {
            if (GameDataManager.Consume(CurrencyType.Money, _cost, ExchangeType.UnlockNewMod))
            {
                AnalyticsManager.FeatureUnlockEvent("Mine", _cost);
                if (_callBack != null)
                {
                    _callBack();
                    // Cleared after use so one Activate runs its callback at most once.
                    _callBack = null;
                }
                Close(false);
            }
        }

        public static void Activate(int buildingId, System.Action callBack)
        {
            _buildingId = buildingId;
            _callBack = callBack;
            JallaRio.Framework.Game.Current.SceneManager.Popup("UnlockNewModScene");
        }

        void ResetUiPosition()
        {
            // Start small so the scale tween in UiShowEffects grows the panel from 0.35.
            PanelTransform.localScale = new Vector3(0.35f, 0.35f, 1);
        }

        void UiShowEffects()
        {
            ResetUiPosition();

            // Two sequences run side by side over 0.35 seconds each: the panel moves to Y 30,
            // bounces to 37 and back, while scaling to 1, overshooting to 1.05 and settling at 1.
            DG.Tweening.Sequence seq1 = DOTween.Sequence();
            seq1.Append(PanelTransform.DOLocalMoveY(30, 0.15f));
            seq1.Append(PanelTransform.DOLocalMoveY(37, 0.1f));
            seq1.Append(PanelTransform.DOLocalMoveY(30, 0.1f));

            DG.Tweening.Sequence seq2 = DOTween.Sequence();
            seq2.Append(PanelTransform.DOScale(Vector3.one, 0.15f));
            seq2.Append(PanelTransform.DOScale(new Vector3(1.05f, 1.05f, 1), 0.1f));
            seq2.Append(PanelTransform.DOScale(Vector3.one, 0.1f));
        }
    }
}
