using System;
using JallaRio.Components;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The message box with its dialog and toast line, and the avatar picker's item.
    /// </summary>
    public static partial class Prefabs
    {
        /// <summary>
        /// The overlay kept across scenes: a yes/no dialog (Box) and the container the toast lines
        /// rise in, one line made from the MessageBoxTipLine prefab child.
        /// </summary>
        private static void MessageBoxPrefab(GameObject go)
        {
            var box = go.AddComponent<MessageBox>();
            go.AddComponent<Canvas>();
            Children(go,
                "Box/Message", typeof(Text),
                "Box/BtnYes", typeof(Image), typeof(Button),
                "Box/BtnYes/Text", typeof(Text),
                "Box/BtnNo", typeof(Image), typeof(Button),
                "Box/BtnNo/Text", typeof(Text),
                "TipLines");
            box.Box = Child(go, "Box");
            box.Message = Child<Text>(go, "Box/Message");
            box.BtnYes = Child<Button>(go, "Box/BtnYes");
            box.BtnNo = Child<Button>(go, "Box/BtnNo");
            box.MessageBoxTipLineContainer = Child(go, "TipLines").transform;
            box.MessageBoxTipLineGo = Resources.Load<MessageBoxTipLine>("Prefabs/MessageBoxTipLine");
            box.ObtainedAchievement = ObtainedAchievement(go);
        }

        /// <summary>
        /// One toast line; MessageBox makes as many as are showing at once.
        /// </summary>
        private static void MessageBoxTipLinePrefab(GameObject go)
        {
            Components(go, typeof(Text), typeof(MessageBoxTipLine));
        }

        /// <summary>
        /// One avatar choice: a button showing the avatar's sprite.
        /// </summary>
        private static void AvatarItem(GameObject go)
        {
            Components(go, typeof(Image), typeof(Button), typeof(AvatarItemController));
            Child(go, "Avatar", typeof(Image));
        }
    }
}
