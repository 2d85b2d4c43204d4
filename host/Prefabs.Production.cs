using Assets.Farm.Scripts.Controller;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The farm's production prefabs: the finished-product icon a factory or the mine shows over
    /// itself, the finished construction site, and the fruits a tree bears.
    /// </summary>
    public static partial class Prefabs
    {
        /// <summary>As bundle/asset: ProducingListController and MineController load it so.</summary>
        public const string ProductIconPath = "Prefabs/ProductUIForCollection/ProductUIForCollection";

        /// <summary>The site of a building whose construction is over (ConstructionController).</summary>
        public const string BuiltSitePath = "level1/buildingconstruct/jianzaowancheng3";

        /// <summary>
        /// A finished product over its building: the icon, a tap that collects it, and the
        /// animations it plays (bobbing when first in line, Touch once collected).
        /// </summary>
        private static void ProductIcon(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Image>();
            Clips(go.AddComponent<Animator>(), "Idle", "UpDownMove", "Touch");
            var icon = go.AddComponent<ProductUIFollowController>();
            icon.IconImage = Child<Image>(go, "Icon");
            go.AddComponent<Button>().onClick.AddListener(icon.OnClick);
        }

        /// <summary>
        /// The finished site: it jumps now and then, and plays Touch when tapped.
        /// </summary>
        private static void BuiltSite(GameObject go)
        {
            Clips(go.AddComponent<Animator>(), "Jump", "Touch");
        }

        /// <summary>
        /// A tree's four fruits: each on the fruit layer (16) with its tag and a collider, around
        /// the crown, where the picking tool is swept over them.
        /// </summary>
        private static void Fruits(GameObject tree)
        {
            for (int i = 0; i < 4; i++)
            {
                GameObject fruit = Child(tree, "Models/State_4/Fruits/" + i, typeof(BoxCollider));
                fruit.layer = 16;
                fruit.tag = "fruit";
                fruit.transform.localPosition = new Vector3(i % 2 == 0 ? -1f : 1f, 3f, i < 2 ? -1f : 1f);
                fruit.GetComponent<BoxCollider>().size = Vector3.one;
            }
        }

        /// <summary>An animator whose controller holds clips of half a second.</summary>
        private static void Clips(Animator animator, params string[] names)
        {
            var clips = new AnimationClip[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                clips[i] = new AnimationClip { name = names[i], length = 0.5f };
            }
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
        }
    }
}
