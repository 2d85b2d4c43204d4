/*
 * Holds two settable strings, an Id and a Post_Id, with no behavior.
 */
namespace JallaRio.Controllers
{
    public class FBReturnObject
    {
        public string Id { get; set; }
        public string Post_Id { get; set; }

    }
}
