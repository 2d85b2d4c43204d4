using System;
using JallaRio.Components;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The message box with its dialog and toast line, the avatar picker's item and the pens'
    /// animal sounds.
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
        /// A pen's animal sounds (AutoAudioPlayer): its own AudioSource, two one-second calls, one
        /// played every 5 to 14 seconds while the pen has animals.
        /// </summary>
        private static void PenSounds(GameObject go)
        {
            var player = go.GetComponent<AutoAudioPlayer>();
            player.AudioSource = go.AddComponent<AudioSource>();
            player.Audio = new[]
            {
                AudioClip.Create(go.name + "_call1", 44100, 1, 44100, false),
                AudioClip.Create(go.name + "_call2", 44100, 1, 44100, false)
            };
            player.MinIntervalTime = 5;
            player.MaxIntervalTime = 15;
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
