/*
 * Pairs an integer Id with a text Title.
 */
namespace galbedex.Models
{
    public class HomeMenuItem
    {
        public int Id { get; set; }

        public string Title { get; set; }
    }
}
