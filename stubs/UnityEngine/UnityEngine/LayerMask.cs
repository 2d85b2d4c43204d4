// Stand-in for Unity's LayerMask (engine replaced by a plain .NET stand-in) with the project's layer names.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers, then the project's own as the scripts use them: 11 Building (placed buildings,
        // "1 << 11 Buildings"), 14 AnimalsHunger and 15 AnimalsFull (AnimalController's hungry and product layers,
        // which GuideController reads back by name), 19 GuideLayer (the only layer hit while the guide runs).
        // River is used only by name (PlaySceneController.WaterStateUpdate); 16 is a user slot no mask in the
        // scripts touches.
        private static readonly string[] _layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "", "Building", "", "", "AnimalsHunger", "AnimalsFull",
            "River", "", "", "GuideLayer", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        private int _mask;

        public int value
        {
            get { return _mask; }
            set { _mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask._mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask._mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return Array.IndexOf(_layerNames, layerName);
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= _layerNames.Length)
            {
                return string.Empty;
            }
            return _layerNames[layer];
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
