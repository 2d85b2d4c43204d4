using System;
using Assets.Farm.Scripts.Controller;
using Language;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The farm's touch: the world camera TouchController moves and casts its rays from, and the
    /// ring menu (SectorMenuController) that a tapped building opens, with the draggable icons
    /// (SectorButtonController) it makes from its icon prefab.
    /// </summary>
    public static partial class Scenes
    {
        private static void PlaySceneFarm(GameObject root)
        {
            // Camera.main: the farm's world camera.
            Child(root, "WorldCamera").tag = "MainCamera";
            PlaySceneBuildings(root);
            MapChests(root);

            const string menu = "PlaySceneUi/SectorMenu";
            var m = Child<SectorMenuController>(root, menu);
            Children(root,
                menu + "/ProductName", typeof(Text), typeof(LanguageText),
                menu + "/RotationButton", typeof(Image), typeof(Button),
                menu + "/EditRotationButton", typeof(Image), typeof(Button));
            m.ProductName = Child<Text>(root, menu + "/ProductName");
            m.RotationButton = Child<Button>(root, menu + "/RotationButton");
            m.EditRotationButton = Child<Button>(root, menu + "/EditRotationButton");
            // The page dots: three pages, each with its lit dot as child 0.
            m.ChangeCropIconPageButton = Child(root, menu + "/ChangeCropIconPageButton");
            m.ChangeFormulaIconPageButton = Child(root, menu + "/ChangeFormulaIconPageButton");
            for (int i = 0; i < 3; i++)
            {
                Child(m.ChangeCropIconPageButton, i + "/On");
                Child(m.ChangeFormulaIconPageButton, i + "/On");
            }
            // The countdown of a growing field, animal or fruit tree, a building site or the mine,
            // with the price and button of its speed-up.
            m.Bar = Child(root, menu + "/Bar");
            m.BarImage = Child<Image>(root, menu + "/Bar/BarImage");
            m.BarText = Child<Text>(root, menu + "/Bar/BarText");
            m.DiamondConsumeText = Child<Text>(root, menu + "/Bar/SpeedUpButton/DiamondConsumeText");
            Child<Button>(root, menu + "/Bar/SpeedUpButton", typeof(Image)).onClick.AddListener(m.OnBtnSpeedUpClick);
            // The rotate ring's edit layout, with the button that stores the selected building.
            m.RotationBg = Child(root, menu + "/RotationBg");
            m.Edit = Child(root, menu + "/RotationBg/Edit");
            Child<Button>(m.Edit, "RecoverButton", typeof(Image)).onClick.AddListener(m.OnRecoverClick);
            // A factory's queue: five slots, each showing its product's icon.
            m.ListBoundPanel = Child(root, menu + "/ListBoundPanel");
            for (int i = 0; i < 5; i++)
            {
                Child(m.ListBoundPanel, i + "/Icon", typeof(Image));
            }

            // The icon the ring copies for each goods, tool or recipe it shows.
            GameObject icon = Child(root, menu + "/IconPrefab", typeof(Image), typeof(SectorButtonController));
            var button = icon.GetComponent<SectorButtonController>();
            button.Image = icon.GetComponent<Image>();
            // Named as the tutorial finds them (GuideController.SetLockMenu).
            button.AmountText = Child<Text>(icon, "Amount");
            button.LockText = Child<Text>(icon, "Lock", typeof(LanguageText));
            icon.SetActive(false);
            m.IconPrefab = button;
        }
    }
}
