/*
 * Twelve named controller buttons, from the four face buttons to START, R3 and R4.
 */
namespace Telveza.Interface
{
    enum Buttons
    {
        TRIANGLE,
        CIRCLE,
        CROSS,
        SQUARE,
        R1, L1,
        R2, L2,
        SELECT,
        START,
        R3, R4
    }
}
