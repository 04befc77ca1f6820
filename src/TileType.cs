/*
 * Tile kinds; the last member, NUM_TILE_TYPES, equals 8, the count of kinds before it.
 */
namespace PrismaticXNA
{
    public enum TileType
    {
        NONE,
        SHINER,
        MONSTER,
        MIRROR,
        PRISM,
        BONUS_MONSTER,
        HINT_MIRROR,
        HINT_PRISM,
        NUM_TILE_TYPES
    }
}
