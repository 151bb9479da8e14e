/*
 * Message carrying the refreshed main-level tree, published after the levels are saved to storage.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Levels
{
    public class CareerLevelsRefreshedMessage
    {
        public readonly List<CareerMainLevelData> Levels;

        public CareerLevelsRefreshedMessage(List<CareerMainLevelData> levels)
        {
            Levels = levels;
        }
    }
}
