/*
 * Shows a sale button while a promotion is running and IAP products are available, with a
 * countdown when less than a day is left. Start picks the first promotion whose StartTime and
 * EndTime bracket LoginServerTime and whose Id is in IapConfigs, hides the button when there is
 * none, and either calls Init directly or waits for MyIAPManager.OnIapInitialized. Init runs its
 * work once and starts the CountDownTimer coroutine, which updates the text every second and hides
 * the button at zero.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.Manager;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

public class SaleButtonController : MonoBehaviour
{
    private Text TimeText;

    private GameObject CountDownGo;

    public DateTime EndTime;

    private PromotionItem _validPromotions;

    /// <summary>
    /// Set once Init has done its work; later calls, including repeated IAP initialization events,
    /// return at once.
    /// </summary>
    private bool init;

    private float _countdown;

    // The engine makes a component through its parameterless constructor.
    public SaleButtonController() : this(false)
    {
    }

    public SaleButtonController(bool init)
    {
        this.init = init;
    }

    private void Start()
    {
        if (GameDataManager.Promotions == null)
        {
            gameObject.SetActive(false);
            return;
        }

        CountDownGo = transform.Find("countdown").gameObject;
        TimeText = CountDownGo.transform.Find("Time").GetComponent<Text>();

        // Both time bounds are strict, so a promotion starting or ending exactly at
        // LoginServerTime is not chosen.
        _validPromotions = GameDataManager.Promotions.Where(p =>
        p.EndTime > GameDataManager.LoginServerTime && p.StartTime < GameDataManager.LoginServerTime && ConfigModel.IapConfigs.ContainsKey(p.Id)).FirstOrDefault();
        if (_validPromotions != null)
        {
            CountDownGo.SetActive(false);
            if (MyIAPManager.Init.Products != null)
            {
                Init(true);
            }
            else
            {
                MyIAPManager.OnIapInitialized += Init;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
        // Taken off first, so Init stays subscribed once and OnDestroy removes it.
        MyIAPManager.OnIapInitialized -= Init;
        MyIAPManager.OnIapInitialized += Init;
    }

    private void OnDestroy()
    {
        try
        {
            MyIAPManager.OnIapInitialized -= Init;
        }
        catch (Exception)
        {
            throw;
        }
    }

    private void Init(bool secc)
    {
        if (init)
        {
            return;
        }

        // A failed IAP initialization hides the button.
        if (!secc)
        {
            gameObject.SetActive(false);
            return;
        }

        Debugger.Debug("SaleButtonController.Init()");

        init = true;

        if (_validPromotions != null && MyIAPManager.Init.Products != null)
        {
            DateTime endTime = _validPromotions.EndTime;

            // Example: EndTime 20:00 and LoginServerTime 15:30 give 16200 seconds, which is 0.1875
            // days, so the countdown starts. An end time that is not in the future matches neither
            // branch, and the countdown stays hidden as Start left it.
            if ((endTime - GameDataManager.LoginServerTime).TotalSeconds > 0)
            {
                EndTime = endTime;
                if ((this.EndTime - GameDataManager.LoginServerTime).TotalDays < 1)
                {
                    StartCoroutine(this.CountDownTimer());
                    CountDownGo.SetActive(true);
                }
                else
                {
                    CountDownGo.SetActive(false);
                }
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private IEnumerator CountDownTimer()
    {
        yield return null;

        // The remaining time is recomputed from EndTime and GameDataManager.LoginServerTime on
        // every pass rather than counted down. Once that difference is no longer positive, the
        // loop ends and the button hides.
        this._countdown = (float)(this.EndTime - GameDataManager.LoginServerTime).TotalSeconds;
        while (this._countdown > 0)
        {
            this._countdown = (float)(this.EndTime - GameDataManager.LoginServerTime).TotalSeconds;
            TimeText.text = this._countdown.FormatLongTimeWithoutUnit();
            yield return new WaitForSeconds(1);
        }

        gameObject.SetActive(false);
    }
}
