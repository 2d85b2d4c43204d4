// Stand-in for EasyTouch's gesture event handler delegates (HedgehogTeam.EasyTouch plug-in replaced by a small working copy).
namespace HedgehogTeam.EasyTouch
{
    public delegate void TouchStartHandler(Gesture gesture);

    public delegate void TouchUpHandler(Gesture gesture);

    public delegate void SimpleTapHandler(Gesture gesture);

    public delegate void LongTapStartHandler(Gesture gesture);

    public delegate void DragStartHandler(Gesture gesture);

    public delegate void DragHandler(Gesture gesture);

    public delegate void DragStart2FingersHandler(Gesture gesture);

    public delegate void Drag2FingersHandler(Gesture gesture);

    public delegate void PinchHandler(Gesture gesture);

    public delegate void TwistHandler(Gesture gesture);
}
