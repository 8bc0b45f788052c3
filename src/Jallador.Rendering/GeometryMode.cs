/*
 * Converts element (vertex or index) counts and offsets to primitive counts and offsets, and back,
 * for five geometry modes. List modes divide or multiply by the elements per primitive. Strip
 * modes share elements, so counts differ by a constant and offsets map one to one. Any other mode
 * throws ArgumentException. Integer division drops leftover elements.
 */
using System;

namespace Jallador.Rendering
{
    public static class GeometryModeExtensions
    {
        /// <summary>
        /// Example: 7 elements give 2 triangles as TriangleList (one element dropped) and 5 as
        /// TriangleStrip. Strip counts go negative for tiny inputs, such as 1 element as
        /// TriangleStrip giving -1.
        /// </summary>
        public static int PrimitiveCount(this GeometryMode mode, int elementCount)
        {
            switch (mode)
            {
                case GeometryMode.PointList:
                    return elementCount;

                case GeometryMode.LineStrip:
                    return elementCount - 1;

                case GeometryMode.LineList:
                    return elementCount / 2;

                case GeometryMode.TriangleStrip:
                    return elementCount - 2;

                case GeometryMode.TriangleList:
                    return elementCount / 3;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Reverses PrimitiveCount for whole primitives: 2 triangles need 4 elements as a strip and
        /// 6 as a list.
        /// </summary>
        public static int ElementCount(this GeometryMode mode, int primitiveCount)
        {
            switch (mode)
            {
                case GeometryMode.PointList:
                    return primitiveCount;

                case GeometryMode.LineStrip:
                    return primitiveCount + 1;

                case GeometryMode.LineList:
                    return primitiveCount * 2;

                case GeometryMode.TriangleStrip:
                    return primitiveCount + 2;

                case GeometryMode.TriangleList:
                    return primitiveCount * 3;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Each strip element starts a new primitive, so strip offsets pass through unchanged. List
        /// offsets round down: element 7 in a TriangleList lies in primitive 2.
        /// </summary>
        public static int PrimitiveOffset(this GeometryMode mode, int elementOffset)
        {
            switch (mode)
            {
                case GeometryMode.PointList:
                    return elementOffset;

                case GeometryMode.LineStrip:
                    return elementOffset;

                case GeometryMode.LineList:
                    return elementOffset / 2;

                case GeometryMode.TriangleStrip:
                    return elementOffset;

                case GeometryMode.TriangleList:
                    return elementOffset / 3;
            }

            throw new ArgumentException();
        }
        /// <summary>
        /// Example: primitive 3 of a LineList starts at element 6.
        /// </summary>
        public static int ElementOffset(this GeometryMode mode, int primitiveOffset)
        {
            switch (mode)
            {
                case GeometryMode.PointList:
                    return primitiveOffset;

                case GeometryMode.LineStrip:
                    return primitiveOffset;

                case GeometryMode.LineList:
                    return primitiveOffset * 2;

                case GeometryMode.TriangleStrip:
                    return primitiveOffset;

                case GeometryMode.TriangleList:
                    return primitiveOffset * 3;
            }

            throw new ArgumentException();
        }
    }
}
