/*
 * Drives one goods slot in the UI: an icon, up to three count texts, an ok mark, a new badge and a
 * shake animation. Each setter picks a display mode: plain text, a new badge, needed against
 * stock, or stock with an optional click callback. Awake caches the Outline, Shadow and Button, so
 * it must run before any setter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts.Data;
using JallaRio.Framework.Manager;
using Random = UnityEngine.Random;

public class GoodsItem : MonoBehaviour
{
    /// <summary>
    /// Text colours for a stock that meets or misses the needed amount in the default SetNeedGoods
    /// overload.
    /// </summary>
    private static readonly Color EnoughColor = new Color(120f / 255f, 55f / 255f, 40f / 255f);
    private static readonly Color NotEnoughColor = new Color(229f / 255f, 0f, 0f);

    private static readonly Vector3 AmountRightBottomPosition = new Vector3(60, 20, 0);

    public Transform AmountGroup;
    public Text Amount0;
    public Text Amount1;
    public Text Amount2;
    public GameObject Ok;
    public Image Icon;
    public GameObject NewImage;
    public Animator ShakeAnimator;

    private Outline _amount0Outline;
    private Shadow _amount0Shadow;

    private int _goodsId;
    private Action<int> _clickAction;

    private Button _clickable;

    void Awake()
    {
        _amount0Outline = Amount0.GetComponent<Outline>();
        _amount0Shadow = Amount0.GetComponent<Shadow>();
        _clickable = GetComponent<Button>();
    }

    public void SetIcon(string path, string name, string resourcePath,string text)
    {
        Icon.sprite = PrefabManager.AbInstantiate<Sprite>(path, name, resourcePath);
        Amount2.text = text;
        Amount0.gameObject.SetActive(false);
        Amount1.gameObject.SetActive(false);
        // The display-only modes turn clicks off; only SetStockGoods with a callback turns them
        // on.
        _clickable.interactable = false;
    }

    public void SetIconOne(string path, string name, string resourcePath)
    {
        Icon.sprite = PrefabManager.AbInstantiate<Sprite>(path, name, resourcePath);
        NewImage.SetActive(true);
        Amount0.gameObject.SetActive(false);
        Amount1.gameObject.SetActive(false);
        Amount2.gameObject.SetActive(false);
        _clickable.interactable = false;
    }

    public void SetNeedGoods(int goodsId, int needAmount, bool playAnimation = true, bool showStockAmount = true, bool rightBottom = false)
    {
        SetNeedGoods(goodsId, needAmount, playAnimation, showStockAmount, EnoughColor, NotEnoughColor, rightBottom ? AmountRightBottomPosition : Vector3.zero);
    }

    public void SetNeedGoods(int goodsId, int needAmount, bool playAnimation, bool showStockAmount, Color enoughColor, Color notEnoughColor, Vector3 amountPosition)
    {
        _goodsId = goodsId;
        Amount2.gameObject.SetActive(false);
        _clickable.interactable = false;
        // With stock shown, Amount0 holds the stock, coloured by whether it covers the need, and
        // Amount1 holds /need. For example, stock 3 and need 5 show 3 in NotEnoughColor, then /5,
        // and no ok mark. Otherwise Amount0 shows only the need, in white, with its outline and
        // shadow on.
        if (showStockAmount)
        {
            // Throws if goodsId has no stock entry; Global.Start adds one for every configured
            // goods id.
            var stockAmount = GameDataManager.GameData.GoodsStock[goodsId];
            Amount0.text = stockAmount + "";
            Amount0.color = stockAmount >= needAmount ? enoughColor : notEnoughColor;
            if (_amount0Shadow != null)
                _amount0Shadow.enabled = false;
            if (_amount0Outline != null)
                _amount0Outline.enabled = false;
            Amount1.text = "/" + needAmount;
            Amount1.gameObject.SetActive(true);
            Ok.SetActive(stockAmount >= needAmount);
        }
        else
        {
            Amount0.text = needAmount + "";
            Amount0.color = Color.white;
            if (_amount0Shadow != null)
                _amount0Shadow.enabled = true;
            if (_amount0Outline != null)
                _amount0Outline.enabled = true;
            Amount1.gameObject.SetActive(false);
            Ok.SetActive(false);
        }
        Icon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + goodsId, "Icons/GoodsIcon/goods_" + goodsId);

        if (playAnimation)
            PlayShakeAnimation();
    }

    public void SetStockGoods(int goodsId, Action<int> clickAction = null)
    {
        _goodsId = goodsId;
        Amount0.gameObject.SetActive(false);
        Amount1.gameObject.SetActive(false);
        Ok.gameObject.SetActive(false);
        Amount2.text = GameDataManager.GameData.GoodsStock[goodsId] + "";
        Amount2.gameObject.SetActive(true);
        Icon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + goodsId, "Icons/GoodsIcon/goods_" + goodsId);

        // A null callback disables the button but leaves any earlier callback stored.
        if (clickAction != null)
        {
            _clickAction = clickAction;
            _clickable.interactable = true;
        }
        else
        {
            _clickable.interactable = false;
        }
    }

    public void OnClick()
    {
        // Invokes the stored callback; it stays null until SetStockGoods receives one, and in that
        // state the button is not interactable.
        _clickAction(_goodsId);
    }

    private void PlayShakeAnimation()
    {
        // Restarts the Shake state from its beginning, even if it is already playing.
        ShakeAnimator.Play("Shake", -1, 0f);
    }
}
