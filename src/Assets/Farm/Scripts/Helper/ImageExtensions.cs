using UnityEngine.UI;

namespace Assets.Farm.Scripts.Helper
{
    /// <summary>
    /// Greying out draws an image with the game's grey material (Global.GreyableMaterial);
    /// un-greying puts back the default material.
    /// </summary>
    public static class ImageExtensions
    {
        public static void GreyOut(this Image image)
        {
            image.material = Global.Init != null ? Global.Init.GreyableMaterial : null;
        }

        public static void UnGreyOut(this Image image)
        {
            image.material = null;
        }
    }
}
