/*
 * Carries one menu entry and whether a user holds the right to it.
 */
namespace LanteRia.Model
{
    public class RightModel
    {
        public string menuID { get; set; }
        public string menuName { get; set; }
        public string parentID { get; set; }
        public bool Valid { get; set; }
    }
}
