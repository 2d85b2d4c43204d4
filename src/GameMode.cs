/// <summary>
/// Game modes: normal, visit or edit, numbered 0 to 2.
/// </summary>
public enum GameMode
{
    Normal,
    Visit,
    Edit
}
