/*
 * Four compass directions followed by NODIR, declared in that order.
 */
namespace PrismaticXNA
{
    public enum DirectionType
    {
        NORTH,
        SOUTH,
        EAST,
        WEST,
        NODIR
    }
}
