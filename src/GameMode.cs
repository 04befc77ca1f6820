/*
 * Eight modes, with gold variants of timed, pieces and points.
 */
namespace PrismaticXNA
{
    public enum GameMode
    {
        TIMED,
        LIMITED_PIECES,
        BIG_POINTS,
        PUZZLE,
        GOLD_TIMED,
        GOLD_PIECES,
        GOLD_POINTS,
        VERSUS
    }
}
