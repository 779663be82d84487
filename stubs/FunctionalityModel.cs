// Stand-in for the machine core library's FunctionalityModel: a function as the machine's
// controller reports it.
namespace CMS_CORE_Library.Models.DataStructures
{
    public class FunctionalityModel
    {
        public int Id { get; set; }
        public bool IsActive { get; set; }
    }
}
