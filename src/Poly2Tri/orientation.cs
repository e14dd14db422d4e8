/*
 * Three-way result that names a clockwise, counterclockwise or collinear arrangement of points.
 */
namespace Poly2Tri
{
    public enum Orientation
    {
        CW,
        CCW,
        Collinear
    }
}
