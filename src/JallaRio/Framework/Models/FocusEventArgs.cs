/*
 * Holds one Cancel flag that a focus event handler can set.
 */
namespace JallaRio.Framework.Models
{
    public class FocusEventArgs
    {
        public bool Cancel;
    }
}
