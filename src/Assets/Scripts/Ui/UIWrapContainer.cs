/*
 * A vertical list container that reuses a small pool of row objects as content scrolls. Start
 * measures the row pitch and the viewport height, then passes a generated 100-entry response to
 * InitData, which creates only enough rows to cover the viewport plus three. FixedUpdate tracks
 * the container's vertical anchored position. When the end of the laid-out rows nears the viewport
 * bottom, Wrap(true) moves the top row object to the end and shifts the container back one row, so
 * the visible rows stay in place.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Farm.Scripts.Controller;
using JallaRio.ServiceClient.Models;
using UUNI.Utilities;


namespace Assets.Farm.Scripts.Ui
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(VerticalLayoutGroup))]
    public class UIWrapContainer : MonoBehaviour
    {
        /// <summary>
        /// Row prefab; it must carry a LayoutElement because Start reads its minHeight.
        /// </summary>
        public LeaderboardItemController LinePrefab;
        public int ShowLineCount;
        /// <summary>
        /// 用于控制container高度 stroe来自服务器的数据模型
        /// 用来生成OneLine
        /// </summary>
        RectTransform rect;
        LeaderboardResponse _lr;
        
       


        /// <summary>
        /// line的index指针，指向最新显示的line编号
        /// 作为line中心点
        /// </summary>
        int topDataIndex;
        int bottomDataIndex;

        /// <summary>
        /// 保存line对象
        /// </summary>
        List<LeaderboardItemController> itemList;
        /// <summary>
        /// 标记当前最顶部的line所在的Go
        /// </summary>
        int TopGoIndex;
        /// <summary>
        /// 获取父容器的ScroolRect组件
        /// </summary>
        ScrollRect sr;

        /// <summary>
        /// Distance between row tops, equal to minHeight plus the layout spacing; example: 80 + 10
        /// = 90.
        /// </summary>
        float lineHight;
        float srHight;
        bool wraping;
        /// <summary>
        /// Requires a ScrollRect on a parent. rect, sr, srHight and itemList must be set before
        /// InitData runs.
        /// </summary>
        void Start()
        {
            rect = transform.rectTransform();
            sr = transform.GetComponentInParent<ScrollRect>();
            srHight = sr.rectTransform().rect.height;
            itemList = new List<LeaderboardItemController>();

            transform.SetAsFirstSibling();

            VerticalLayoutGroup _vlg = GetComponent<VerticalLayoutGroup>();
            lineHight = _vlg.spacing + LinePrefab.transform.GetComponent<LayoutElement>().minHeight;

            LeaderboardResponse fakeData = new LeaderboardResponse();
            fakeData.TopPlayers = new LeaderboardData[100];

            for (int i = 0; i < 100; i++)
            {
                fakeData.TopPlayers[i] = new LeaderboardData()
                {
                    Avatar = 0,
                    Country = "test",
                    Guid = "test",
                    Level = 10,
                    Name = "test",
                    Rank = i + 1,
                    Score = 100 - i
                };
            }

            InitData(fakeData);

            Debugger.ForceAllOutput();
        }



        /// <summary>
        /// 初始化line对象
        /// </summary>
        public void InitData(LeaderboardResponse lr)
        {
            _lr = lr;
            // Pool size is min(entries, ceil(viewport / pitch) + 3). Example: a 500 viewport and a
            // 90 pitch give ceil(5.56) = 6, plus 3, so 9 objects for 100 entries.
            for (int i = 0; i < Mathf.Min(lr.TopPlayers.Length, Mathf.CeilToInt(srHight / lineHight) + 3); i++)
            {
                LeaderboardItemController go = Instantiate(LinePrefab);
                itemList.Add(go);
                go.transform.SetParent(transform, false);
                go.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// 回绕操作
        /// </summary>
        /// <param name="up">标记回绕方向，true向上，false向下</param>
        private void Wrap(bool up)
        {
            if (up)
            {
                Debugger.Debug("Wrap{0}", up);
                // Stops once bottomDataIndex reaches the end of the data.
                if (bottomDataIndex >= _lr.TopPlayers.Length)
                {
                    return;
                }
                
                // The top object moves to the end and is named after the data index it now stands
                // for. TopGoIndex advances around itemList, returning to 0 after the last object.
                itemList[TopGoIndex].transform.SetAsLastSibling();
                itemList[TopGoIndex].name = string.Format("No{0}",bottomDataIndex);
                TopGoIndex = TopGoIndex + 1 >= itemList.Count ? 0 : TopGoIndex + 1;
                // Shifting up by one pitch cancels the jump caused by moving a row from top to
                // bottom.
                rect.anchoredPosition += new Vector2(0, -lineHight);
                topDataIndex++;
                bottomDataIndex++;
            }

            wraping = false;
        }

        float lastY;
        float offset;
        
        /// <summary>
        /// A positive offset means the content moved up. Wrap(true) fires when the content below
        /// the scrolled-past part is shorter than the viewport plus two rows. Example: with a
        /// height of 900, a viewport of 500 and a pitch of 90, it fires once y exceeds 220.
        /// </summary>
        void FixedUpdate()
        {
            if (lastY != rect.anchoredPosition.y)
            {
                offset = rect.anchoredPosition.y - lastY;
                lastY = rect.anchoredPosition.y;

                if (offset < 0)
                {
                   if (rect.anchoredPosition.y < 2 * lineHight) { Wrap(false); }
                }
                else if (offset > 0)
                {
                    if (rect.sizeDelta.y - rect.anchoredPosition.y < srHight + 2 * lineHight) { Debugger.Debug(rect.anchoredPosition.y.ToString()); Wrap(true); Debugger.Debug(rect.anchoredPosition.y.ToString()); }

                }
            }
        }
    }

    public class UIWrapItem : MonoBehaviour
    {

    }
}
