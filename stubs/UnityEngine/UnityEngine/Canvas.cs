// Stand-in for Unity's Canvas (engine replaced by a plain .NET stand-in; nothing is drawn).
namespace UnityEngine
{
    /// <summary>
    /// The root of a UI: how it is placed (overlay, in front of a camera, or in the world) and its scale.
    /// Adding it to a GameObject gives the object a RectTransform.
    /// </summary>
    public sealed class Canvas : Behaviour
    {
        private RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;
        private Camera _worldCamera;
        private float _scaleFactor = 1f;

        public RenderMode renderMode
        {
            get { return _renderMode; }
            set { _renderMode = value; }
        }

        /// <summary>
        /// The camera of a ScreenSpaceCamera or WorldSpace canvas.
        /// </summary>
        public Camera worldCamera
        {
            get { return _worldCamera; }
            set { _worldCamera = value; }
        }

        /// <summary>
        /// Screen pixels per canvas unit (a CanvasScaler would set it); 1 by default.
        /// </summary>
        public float scaleFactor
        {
            get { return _scaleFactor; }
            set { _scaleFactor = value; }
        }
    }
}
