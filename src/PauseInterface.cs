/*
 * Pause, unpause and bonus-mode calls plus dialog layer and content manager name.
 */
using FlatRedBall.Graphics;

namespace PrismaticXNA
{
    interface PauseInterface
    {
        Layer DialogLayer { get; }
        string ContentManagerName { get; }
        void Pause();
        void Unpause();
        void GoToBonusMode();
    }
}
