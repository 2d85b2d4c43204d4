/// <summary>
/// Building stages: constructing, completed, or awaiting a click to destroy.
/// </summary>
public enum ConstructionState
{
    Constructing,
    Completed,
    ClickToDestroy
}
