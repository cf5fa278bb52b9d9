/*
 * One block in a stack: an item number, its centre and its width.
 */
namespace DralaRia.MiniGames.Tower
{
    public struct TowerBlock
    {
        public int Item;
        public double Centre;
        public double Width;
    }
}
