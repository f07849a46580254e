/*
 * A screen that the application draws and updates with a time step.
 */
namespace Telveza.Interface
{
    public interface Perspective
    {
        void Draw();
        void Update(float dt);
    }
}
