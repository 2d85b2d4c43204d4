/*
 * Named text styles: Body1, Body2, Digital, Title and Compatible, numbered 0 to 4.
 */
namespace Style
{
    public enum TextStyle
    {
        Body1,
        Body2,
        Digital,
        Title,
        Compatible
    }
}
