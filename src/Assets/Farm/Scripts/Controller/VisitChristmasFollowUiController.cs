/*
 * Shows sign-in progress as a count and fill bar plus a tag marking that today's sign-in is still
 * open. OnEnable hides the object when GameDataManager has no sign event; otherwise RefreshUi
 * reads total, used and signed state and draws them. Awake stores the instance in a static field
 * so ClickChange can update the display from elsewhere, counting the click locally without
 * reloading the state.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts.Data;

namespace Assets.Farm.Scripts.Controller
{
    public class VisitChristmasFollowUiController : MonoBehaviour
    {
        public Image ProgessImage;
        public Text ProgessText;
        public GameObject FirstTag;

        private int _totalCount;
        private int _usedCount;
        private bool _hasSigned;
        /// <summary>
        /// Last instance to run Awake; ClickChange needs one to exist.
        /// </summary>
        private static VisitChristmasFollowUiController _instance;

        private void Awake()
        {
            _instance = this;
        }

        void OnEnable()
        {
            var signEvent = GameDataManager.GetSignEvent();
            if (signEvent != null)
            {
                RefreshUi();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void RefreshUi()
        {
            GameDataManager.GetSignState(out _totalCount, out _usedCount, out _hasSigned);
            var point = transform.GetChild(0).gameObject;

            // Enables the first child's GiftClickUiFollowController before activating that child.
            point.GetComponent<GiftClickUiFollowController>().enabled = true;
            point.SetActive(true);


            // A total of 0 is shown as unlimited and the fill bar is left untouched, avoiding
            // division by zero; otherwise 3 used of 7 fills 0.43.
            if (_totalCount == 0)
            {
                ProgessText.text = _usedCount.ToString() + "/" + "∞";
            }
            else
            {
                ProgessText.text = _usedCount.ToString() + "/" + _totalCount.ToString();
                ProgessImage.fillAmount = (float)_usedCount / (float)_totalCount;
            }


            if (!_hasSigned)
            {
                FirstTag.SetActive(true);
            }
            else
            {
                FirstTag.SetActive(false);
            }
        }

        public static void ClickChange()
        {
            // Acts only while the tag is visible, so repeated clicks add one use at most until
            // RefreshUi shows the tag again.
            if (_instance.FirstTag.activeInHierarchy)
            {
                _instance.FirstTag.SetActive(false);
                _instance._usedCount++;
                if (_instance._totalCount == 0)
                {
                    _instance.ProgessText.text = _instance._usedCount.ToString() + "/" + "∞";
                }
                else
                {
                    _instance.ProgessText.text = _instance._usedCount.ToString() + "/" + _instance._totalCount.ToString();
                    _instance.ProgessImage.fillAmount = (float)_instance._usedCount / (float)_instance._totalCount;
                }
            }
        }

    }
}
