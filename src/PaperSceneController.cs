/*
 * Shows the post board as stacked paper pages of up to six posts each. Posts is static and shared,
 * filled either from the gateway or from a JSON cache file in persistent data. OnActivated fetches
 * again when the refresh interval has passed, or when no cache loads while FocusCounter is zero.
 * OnPostsGot saves the result and lays it out, and LayoutPosts flies old pages away and new ones
 * in.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework.Controller;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.StallService;
using UnityEngine;
using Language;
using Newtonsoft.Json;
using UUNI.Utilities;

public class PaperSceneController : BaseSceneController
{
    public PaperController PaperPrefab;
    public Transform PaperParentTransform;
    public GameObject Wait;
    public static List<PostItem> Posts;
    private const string FileName = "Post";

    protected override void Start()
    {
        // Lays out whatever Posts holds at start; if it is null a single page is built with no
        // items.
        Wait.SetActive(false);
        LayoutPosts(true);
        base.Start();
    }

    protected override void OnActivated()
    {
        // Once the refresh interval has passed the server is asked again, with the wait overlay
        // shown until OnPostsGot hides it.
        if ((GameDataManager.LoginServerTime - GameDataManager.MyGameData.LastRefreshPostTime).TotalSeconds >
            ConfigModel.OtherConfig.PostRefreshIntervalSecond)
        {
            Wait.SetActive(true);
            Gateway.GetPosts(GameDataManager.MyPlayerData.Guid, GameDataManager.MyGameData.Level, OnPostsGot);
        }
        else if (FocusCounter == 0)
        {
            // When FocusCounter is zero the cached posts are used, and the gateway is asked only
            // if no cache could be read.
            if (LoadData())
                LayoutPosts(true);
            else
            {
                Wait.SetActive(true);
                Gateway.GetPosts(GameDataManager.MyPlayerData.Guid, GameDataManager.MyGameData.Level, OnPostsGot);
            }
        }
        base.OnActivated();
    }

    public void OnBtnCloseClick()
    {
        PlaySceneController.UiMoveBackEffect();
        Close();
    }

    private static bool LoadData()
    {
        // The cache file is named by the MD5 of FileName, and SaveData uses the same path.
        var path = System.IO.Path.Combine(Application.persistentDataPath, Cryptography.Md5(FileName));
        if (!System.IO.File.Exists(path))
        {
            return false;
        }
        var json = System.IO.File.ReadAllText(path);
        Posts = JsonConvert.DeserializeObject<List<PostItem>>(json);
        // A file that deserializes to null counts as no cache, which makes the caller fetch from
        // the server.
        if (Posts != null)
        {
            return true;
        }
        return false;
    }

    private static void SaveData()
    {
        var path = System.IO.Path.Combine(Application.persistentDataPath, Cryptography.Md5(FileName));
        var json = JsonConvert.SerializeObject(Posts);
        System.IO.File.WriteAllText(path, json);
    }

    private float _lastErrorShowTime;

    private void OnPostsGot(bool success, List<PostItem> posts)
    {
        Debug.Log("$$$$OnPostsGot");
        try
        {
            // Posts takes the callback's list whether or not the call succeeded, and that list is
            // then saved and laid out.
            Posts = posts;
            // Only a successful fetch moves the refresh time forward, so after a failure the next
            // activation asks the server again.
            if (success)
                GameDataManager.MyGameData.LastRefreshPostTime =
                    GameDataManager.LoginServerTime;
            else if (Activated &&
                     (Time.realtimeSinceStartup - _lastErrorShowTime).GreaterThan(1.5f))
            {
                // The network error shows at most once per 1.5 s of real time, and only while the
                // scene is activated.
                _lastErrorShowTime = Time.realtimeSinceStartup;
                MessageBox.Show(LanguageService.GetFromFile("UI",
                    "ConnectToPostAndStallFailed",
                    "Connect server failed, please check your network and try again later."));
            }

            // Checked because this callback can arrive after the scene's objects are gone.
            if (Wait != null)
                Wait.SetActive(false);
            SaveData();
            LayoutPosts(true);
        }
        catch (Exception e)
        {
            Debug.Log("$$$$" + e.Message);
        }
    }

    void LayoutPosts(bool newpaper)
    {
        // When newpaper is false nothing is laid out.
        if (newpaper)
        {
            var pages = PaperParentTransform.GetComponentsInChildren<PaperController>();
            if (pages != null)
            {
                for (int i = 0; i < pages.Length; i++)
                {
                    var page = pages[i];
                    // Each old page flies off to the left or right at a random height, staggered
                    // 0.06 s apart, and is destroyed once its shrink tween ends.
                    page.transform.DOLocalMove(
                        new Vector2(
                            UnityEngine.Random.Range(0, 100) > 50
                                ? UnityEngine.Random.Range(-900, -1000)
                                : UnityEngine.Random.Range(900, 1000), UnityEngine.Random.Range(-400, 400)), 0.5f)
                        .SetEase(Ease.OutQuad)
                        .SetDelay(i * 0.06f);
                    page.transform.DOScale(new Vector3(0.6f, 0.6f, 0.0f), 0.5f).SetDelay(i * 0.06f)
                        .OnComplete(
                            () => { Destroy(page.gameObject); });
                }
            }

            // Six posts per page. For 13 posts this gives (12)/6+1 = 3 pages, the last from
            // GetRange(12, 1); for 0 posts it gives 1 page with an empty range.
            int pagecounter = Posts != null ? (Posts.Count - 1) / 6 + 1 : 1;
            for (int page = 0; page < pagecounter; page++)
            {
                var p = Instantiate(PaperPrefab);
                p.SetItems(page, Posts == null ? null : Posts.GetRange(page * 6, Math.Min(6, Posts.Count - page * 6)));
                p.transform.SetParent(PaperParentTransform, false);
                p.rectTransform().anchoredPosition = new Vector2(UnityEngine.Random.Range(0, 100) > 50
                    ? UnityEngine.Random.Range(-900, -1000)
                    : UnityEngine.Random.Range(900, 1000), UnityEngine.Random.Range(-400, 400));
                p.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-4, 4));
                // Each new page goes behind those already placed, so page 0 ends on top.
                p.transform.SetAsFirstSibling();
                p.transform.localScale = new Vector3(0.6f, 0.6f, 0.0f);
                p.transform.DOLocalMove(new Vector2(UnityEngine.Random.Range(-15, 15), UnityEngine.Random.Range(-20, 20)),
                    0.5f)
                    .SetEase(Ease.OutQuad).SetDelay(pagecounter * 0.06f - page * 0.06f);
                p.transform.DOScale(Vector3.one, 0.5f)
                    .SetDelay(pagecounter * 0.06f - page * 0.06f);
            }
        }
    }
}
