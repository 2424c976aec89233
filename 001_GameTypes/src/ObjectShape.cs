/*
 * Three shape choices with implicit values: Ellipse 0, Rectangle 1, Circle 2.
 */
namespace GameTypes
{
    public enum ObjectShape
    {
        Ellipse,
        Rectangle,
        Circle
    }
}
