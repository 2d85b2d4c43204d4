/*
 * Slides the top HUD pieces on or off screen by tweening their anchored positions over 0.5
 * seconds. Trigger first shows or hides the settings, experience, charm, diamond and money
 * elements depending on visitor mode, then slides everything in. Experience, settings and charm
 * move only while they are active. The right-hand group, meaning money, diamond and the treasure
 * collector, always moves.
 */
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using UnityEngine;

namespace Assets.Farm.Scripts.Effects
{
    /// <summary>
    /// 頂部UI移入移出的效果。
    /// </summary>
    public class TopUIEffects : MonoBehaviour
    {
        //經驗值
        public RectTransform ExpUi;
        //設定
        public RectTransform SettingUi;
        //錢錢
        public RectTransform MoneyUi;
        //鑽鑽
        public RectTransform DiamondUi;
        //魅力
        public RectTransform CharmUi;
        //寶藏食譜
        public RectTransform TreasureCollectorUi;
        //寶藏食譜動畫
        public RectTransform TreasureCollectorJumpyUi;
        //橫
        private Vector3 horizontalScale;
        //直
        private Vector3 verticalScale;

        /// <summary>
        /// Trigger Menu Effects
        /// </summary>
        public void Trigger()
        {
            // In visitor mode the player's own stats and settings are hidden. Otherwise they are
            // re-enabled before they slide in.
            if (GameDataManager.VisitorMode)
            {
                SettingUi.gameObject.SetActive(false);
                ExpUi.gameObject.SetActive(false);
                CharmUi.gameObject.SetActive(false);
                DiamondUi.gameObject.SetActive(false);
                MoneyUi.gameObject.SetActive(false);
            }
            else
            {
                SettingUi.gameObject.SetActive(true);
                ExpUi.gameObject.SetActive(true);
                CharmUi.gameObject.SetActive(true);
                DiamondUi.gameObject.SetActive(true);
                MoneyUi.gameObject.SetActive(true);
            }

            AllMoveBack();
        }

        public void AllMoveOut()
        {
            // Experience and charm leave vertically and settings leaves horizontally. An inactive
            // element keeps its position.
            if (ExpUi.gameObject.activeSelf)
            {
                ExpUi.DOAnchorPosY(48.4f, 0.5f);
            }
            if (SettingUi.gameObject.activeSelf)
            {
                SettingUi.DOAnchorPosX(-42, 0.5f);
            }   
            if (CharmUi.gameObject.activeSelf)
            {
                CharmUi.DOAnchorPosY(50, 0.5f);
            }
            RightUiMoveOut();
        }

        public void AllMoveBack()
        {
            // These targets are the on-screen positions that AllMoveOut moves away from, for
            // example experience from 48.4 back to -52 on Y.
            if (ExpUi.gameObject.activeSelf)
            {
                ExpUi.DOAnchorPosY(-52, 0.5f);  
            }
            if (SettingUi.gameObject.activeSelf)
            {
                SettingUi.DOAnchorPosX(44, 0.5f);    
            }
            if (CharmUi.gameObject.activeSelf)
            {
                CharmUi.DOAnchorPosY(-40, 0.5f);    
            }
            RightUiMoveBack();
        }

        public void RightUiMoveOut()
        {
            // Money and diamond are tweened even when Trigger has hidden them, so they are already
            // back in place if shown again.
            MoneyUi.DOAnchorPosY(42,0.5f);
            DiamondUi.DOAnchorPosY(42,0.5f);
            TreasureCollectorUi.DOAnchorPosX(367,0.5f);
        }

        public void RightUiMoveBack()
        {
            MoneyUi.DOAnchorPosY(-40,0.5f);
            DiamondUi.DOAnchorPosY(-40,0.5f);
            TreasureCollectorUi.DOAnchorPosX(-58,0.5f);
        }
    }

}
