using System;
using Microsoft.Xna.Framework;

/// <summary>
/// Класс вычисляющий различные пересечения.
/// </summary>
public static class CollisionHelper
{
    /// <summary>
    /// Вычисление пересечения двух линий и точки, в которой они пересекаются.
    /// </summary>
    /// <param name="point1">Первая точка первой линии.</param>
    /// <param name="point2">Вторая точка первой линии.</param>
    /// <param name="point3">Первая точка второй линии.</param>
    /// <param name="point4">Вторая точка второй линии.</param>
    /// <param name="intPoint">Точка пересечения.</param>
    /// <returns>Существует пересечение или нет.</returns>
    public static bool SegmentIntersection(Vector2 point1, Vector2 point2, Vector2 point3, Vector2 point4, out Vector2 intPoint)
    {
        intPoint = Vector2.Zero;

        double ua, ub;
        // den is the cross product of the two directions. It is zero when the segments are
        // parallel or collinear, and those cases count as no hit even if the segments overlap.
        double den = (point2.X - point1.X) * (point4.Y - point3.Y) - (point2.Y - point1.Y) * (point4.X - point3.X);

        if (den == 0)
            return false;

        // ua and ub are the positions along each segment. For (0,0)-(2,2) against (0,2)-(2,0): den
        // = -8, nua = -4, so ua = 0.5.
        double nua = (point1.Y - point3.Y) * (point4.X - point3.X) - (point1.X - point3.X) * (point4.Y - point3.Y);
        
        ua = nua / den;

        double nub = (point1.Y - point3.Y) * (point2.X - point1.X) - (point1.X - point3.X) * (point2.Y - point1.Y);
        
        ub = nub / den;

        // The range is inclusive, so segments that only share an endpoint still count as a hit.
        if (ua < 0 || ua > 1 || ub < 0 || ub > 1)
            return false;

        // Continuing the example above, ua = 0.5 gives the point (1,1).
        intPoint.X = (float)(point1.X + ua * (point2.X - point1.X));
        intPoint.Y = (float)(point1.Y + ua * (point2.Y - point1.Y));

        return true;
    }

    /// <summary>
    /// Вычисление пересечения двух окружностей.
    /// </summary>
    /// <param name="point1">Позиция первой окружности.</param>
    /// <param name="radius1">Радиус первой окружности.</param>
    /// <param name="point2">Позиция второй окружности.</param>
    /// <param name="radius2">Радиус второй окружности.</param>
    /// <returns>Существует пересечение или нет.</returns>
    public static bool CirclesOverlap(Vector2 point1, float radius1, Vector2 point2, float radius2)
    {
        Vector2 dist = new Vector2(point2.X - point1.X, point2.Y - point1.Y);

        // Squared lengths avoid a square root. Touching counts as a hit: with radii 1 and 2 at
        // distance 3, 9 <= 9.
        return dist.LengthSquared() <= (radius1 + radius2) * (radius1 + radius2);
    }

    /// <summary>
    /// Вычисление пересечения круга и прямоугольника.
    /// </summary>
    /// <param name="point">Позиция точки.</param>
    /// <param name="radius">Радиус.</param>
    /// <param name="rect">Прямоугольная область.</param>
    /// <param name="data">Данные вычисления.</param>
    /// <returns>Существует пересечение или нет.</returns>
    public static bool CircleRectangleCollision(Vector2 point, float radius, Rectangle rect, ref CollisionResult data)
    {
        // Clamping the centre into the rectangle gives the closest point of the rectangle to the
        // centre.
        float cx = point.X;
        if (cx < rect.Left)
            cx = rect.Left;

        if (cx > rect.Right)
            cx = rect.Right;

        float cy = point.Y;
        if (cy < rect.Top)
            cy = rect.Top;

        if (cy > rect.Bottom)
            cy = rect.Bottom;

        Vector2 dist = new Vector2(point.X - cx, point.Y - cy);
        float distLength = dist.Length();

        // A centre inside the rectangle clamps to itself, giving distance 0 and no hit. Exact
        // touching is also no hit because the test is strict.
        if (distLength > 0 && distLength < radius)
        {
            data.Hit = true;
            data.Depth = radius - distLength;
            data.Normal = Vector2.Normalize(dist);
            data.Point = new Vector2(cx, cy);
        }
        else
        {
            // On a miss only Hit is written, so Point, Normal and Depth keep whatever values they
            // had before.
            data.Hit = false;
        }

        return data.Hit;
    }

    /// <summary>
    /// Вычисление пересечения круга и линии.
    /// </summary>
    /// <param name="point">Точка.</param>
    /// <param name="radius">Радиус.</param>
    /// <param name="a">Первая точка отрезка линии.</param>
    /// <param name="b">Вторая точка отрезка линии.</param>
    /// <param name="data">Вычисленные данные.</param>
    /// <returns>Существует пересечение или нет.</returns>
    public static bool CircleSegmentCollision(Vector2 point, float radius, Vector2 a, Vector2 b, ref CollisionResult data)
    {
        Vector2 vectorA = new Vector2(point.X - a.X, point.Y - a.Y);
        Vector2 vectorB = new Vector2(b.X - a.X, b.Y - a.Y);

        float squareLength = vectorB.LengthSquared();
        // A zero-length segment returns false without writing anything to data.
        if (squareLength <= 0)
            return false;

        float dot = Vector2.Dot(vectorA, vectorB);
        // a2 is the projection of the centre onto the segment, as a fraction of its length.
        // Clamping to [0,1] keeps the closest point on the segment.
        float a2 = dot / squareLength;

        if (a2 < 0)
            a2 = 0;
        else if (a2 > 1)
            a2 = 1;
        
        // Point and Normal are written even when the result is a miss.
        data.Point = a + (a2 * vectorB);
        data.Normal = point - data.Point;

        float length = data.Normal.LengthSquared();
        float radSq = (radius * radius);

        // Unlike the rectangle test, touching counts here (<=). A centre lying exactly on the
        // segment is still no hit.
        if (length > 0 && length <= radSq)
        {
            data.Normal.Normalize();
            // Distance is taken again from the unnormalised offset, because Normal has just been
            // normalised.
            data.Depth = radius - new Vector2(point.X - data.Point.X, point.Y - data.Point.Y).Length();
            data.Hit = true;
        }
        else
        {
            data.Hit = false;
        }

        return data.Hit;
    }

    /// <summary>
    /// Структура-контейнер данных пересечения.
    /// </summary>
    public struct CollisionResult
    {
        /// <summary>
        /// Пересекается ли область.
        /// </summary>
        public bool Hit;

        /// <summary>
        /// Точка пересечения.
        /// </summary>
        public Vector2 Point;

        /// <summary>
        /// Нормаль.
        /// </summary>
        public Vector2 Normal;

        /// <summary>
        /// Перекрытие.
        /// </summary>
        public float Depth;
    }
}
