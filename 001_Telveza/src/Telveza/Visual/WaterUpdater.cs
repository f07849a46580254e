/*
 * Advances the shared water scroll each update; the dt argument goes unused.
 */
using Telveza.Utilities;

namespace Telveza.Visual
{
    public class WaterUpdater : AutoUpdater
    {
        public override void Update(float dt)
        {
            WaterShader.UpdateAnimation();
        }
    }
}
