/*
 * Keeps an axis-aligned box as a minimum and a maximum corner and answers questions about it: its
 * size, its center and its eight corners, whether points or other boxes lie inside it, and whether
 * a neighbouring box sits flush against one face. A box built with no arguments starts inverted,
 * so repeated Extend calls grow it around whatever points or boxes are fed in. Side, SideNormal
 * and SideUV take the same face index 0–5 and face-corner index 0–3. Each builds on Corner or
 * Width, so one pair of indices yields a position, a unit vector and a 2D coordinate scaled by the
 * face's size.
 */
using System;
using Microsoft.Xna.Framework;
namespace EvmeRo
{
    public class BoundingBox
    {
        /// <summary>
        /// Names the six faces 0 to 5. Only AreSidesCoincident takes this enum; SideWidth,
        /// SideNormal, SideUV and Side take a plain int for the face.
        /// </summary>
        public enum ESide
        {
            FRONT = (0),
            BACK = (FRONT + 1),
            LEFT = (BACK + 1),
            RIGHT = (LEFT + 1),
            TOP = (RIGHT + 1),
            BOTTOM = (TOP + 1),
        };
        /// <summary>
        /// Lowest X, Y and Z of the box. It is public and mutable, and nothing checks that it stays
        /// at or below m_max.
        /// </summary>
        public Vector3 m_min;
        /// <summary>
        /// Highest X, Y and Z of the box, paired with m_min.
        /// </summary>
        public Vector3 m_max;
        /// <summary>
        /// Returns true when check sits against the named face of this box and covers exactly that
        /// face. The two extents across the face must match, check's touching coordinate must equal
        /// this box's coordinate on that face, and the two min coordinates across the face must
        /// match. Depth along the face axis is not compared, and every test uses exact float
        /// equality. Example: this box from (0,0,0) to (1,1,1) and check from (0,0,1) to (1,1,3)
        /// give true for FRONT, since check.m_min.Z of 1 equals this.m_max.Z of 1.
        /// </summary>
        public bool AreSidesCoincident(BoundingBox check, ESide side)
        {
            switch (side)
            {
                // BACK, LEFT and BOTTOM test this box's min face, so check's max coordinate must
                // touch it. FRONT, RIGHT and TOP test this box's max face against check's min
                // coordinate.
                case ESide.BACK:
                    if (
                           check.Width().X == this.Width().X &&
                           check.Width().Y == this.Width().Y && 
                           check.m_max.Z == this.m_min.Z &&
                           check.m_min.X == this.m_min.X &&
                           check.m_min.Y == this.m_min.Y
                        )
                    {
                        return true;
                    }
                    return false;
                case ESide.FRONT:
                    if (
                           check.Width().X == this.Width().X &&
                           check.Width().Y == this.Width().Y && 
                           check.m_min.Z == this.m_max.Z &&
                           check.m_min.X == this.m_min.X &&
                           check.m_min.Y == this.m_min.Y
                        )
                    {
                        return true;
                    }
                    return false;
                case ESide.LEFT:
                    if (
                           check.Width().Y == this.Width().Y &&
                           check.Width().Z == this.Width().Z && 
                           check.m_max.X == this.m_min.X && 
                           check.m_min.Y == this.m_min.Y &&
                           check.m_min.Z == this.m_min.Z
                        )
                    {
                        return true;
                    }
                    return false;
                case ESide.RIGHT:
                    if (
                           check.Width().Y == this.Width().Y &&
                           check.Width().Z == this.Width().Z && 
                           check.m_min.X == this.m_max.X && 
                           check.m_min.Y == this.m_min.Y &&
                           check.m_min.Z == this.m_min.Z
                        )
                    {
                        return true;
                    }
                    return false;
                case ESide.TOP:
                    if (
                           check.Width().X == this.Width().X &&
                           check.Width().Z == this.Width().Z && 
                           check.m_min.Y == this.m_max.Y && 
                           check.m_min.X == this.m_min.X &&
                           check.m_min.Z == this.m_min.Z
                        )
                    {
                        return true;
                    }
                    return false;
                case ESide.BOTTOM:
                    if (
                           check.Width().X == this.Width().X &&
                           check.Width().Z == this.Width().Z && 
                           check.m_max.Y == this.m_min.Y && 
                           check.m_min.X == this.m_min.X &&
                           check.m_min.Z == this.m_min.Z
                        )
                    {
                        return true;
                    }
                    return false;
            }
            // Reached only for a value outside the six named faces, such as an integer cast to
            // ESide.
            return false;
        }
        /// <summary>
        /// Starts the box inverted, with min at 1e6 and max at -1e6 on every axis. The first
        /// Extend(point) then replaces both with that point; e.g. Extend((2,3,4)) makes min and max
        /// both (2,3,4). This holds for coordinates between -1e6 and 1e6. Until the box is
        /// extended, Width is negative and Contains(point) is false for every finite point.
        /// </summary>
        public BoundingBox ()
        {
            m_min = new Vector3(1e+006f, 1e+006f, 1e+006f);
            m_max = new Vector3(-1e+006f, -1e+006f, -1e+006f);
        }
        /// <summary>
        /// Stores the corners as given, without checking that min is at or below max on each axis.
        /// </summary>
        public BoundingBox (Vector3 min, Vector3 max)
        {
            m_min = min;
            m_max = max;
        }
        ///
        /// get the width of the box
        ///
        public Vector3 Width()
        {
            // Gives the extent along all three axes, not just X. For example, min (1,2,3) and max
            // (4,6,8) give (3,4,5).
            return m_max - m_min; 
        }
        public Vector3 Center()
        {
            // Midpoint of the two corners; for the box above this is (2.5,4,5.5).
            return (m_max + m_min) / 2.0f;
        }
        /// <summary>
        /// Picks one of eight corners using the bits of index. Bit 0 set chooses max X, bit 1 set
        /// chooses min Y (so 0, 1, 4 and 5 use max Y), and bit 2 set chooses max Z. For example, 6
        /// (binary 110) gives (min X, min Y, max Z). An index outside 0–7 matches no case and
        /// returns (0,0,0).
        /// </summary>
        public Vector3 Corner(int index)
        {
            Vector3 re = new Vector3(0, 0, 0);
            switch (index)
            {
                case 0:
                    re.X = m_min.X;
                    re.Y = m_max.Y;
                    re.Z = m_min.Z;
                    break;
                case 1:
                    re.X = m_max.X;
                    re.Y = m_max.Y;
                    re.Z = m_min.Z;
                    break;
                case 2:
                    re.X = m_min.X;
                    re.Y = m_min.Y;
                    re.Z = m_min.Z;
                    break;
                case 3:
                    re.X = m_max.X;
                    re.Y = m_min.Y;
                    re.Z = m_min.Z;
                    break;
                case 4:
                    re.X = m_min.X;
                    re.Y = m_max.Y;
                    re.Z = m_max.Z;
                    break;
                case 5:
                    re.X = m_max.X;
                    re.Y = m_max.Y;
                    re.Z = m_max.Z;
                    break;
                case 6:
                    re.X = m_min.X;
                    re.Y = m_min.Y;
                    re.Z = m_max.Z;
                    break;
                case 7:
                    re.X = m_max.X;
                    re.Y = m_min.Y;
                    re.Z = m_max.Z;
                    break;
            }

            return re;
        }
        /// <summary>
        /// Bounds are inclusive, so a point on a face, edge or corner counts as inside. The first
        /// failing axis test returns false.
        /// </summary>
        public bool Contains(Vector3 point)
        {
            if (point.X < m_min.X)
                return false;
            if (point.Y < m_min.Y)
                return false;
            if (point.Z < m_min.Z)
                return false;

            if (point.X > m_max.X)
                return false;
            if (point.Y > m_max.Y)
                return false;
            if (point.Z > m_max.Z)
                return false;

            return true;
        }
        /// <summary>
        /// Both boxes are axis-aligned, so if all eight corners of box lie inside this one, all of
        /// box does. One corner outside is enough to return false.
        /// </summary>
        public bool Contains(BoundingBox box)
        {
            for (int i = 0; i < 8; i++)
            {
                if (!Contains(box.Corner(i)))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Grows each axis on its own to take in the point and never shrinks the box; a point
        /// already inside leaves it unchanged.
        /// </summary>
        public void Extend(Vector3 point)
        {
            if (point.X < this.m_min.X)
                this.m_min.X = point.X;
            if (point.Y < this.m_min.Y)
                this.m_min.Y = point.Y;
            if (point.Z < this.m_min.Z)
                this.m_min.Z = point.Z;
            
            if (point.X > this.m_max.X)
                this.m_max.X = point.X;
            if (point.Y > this.m_max.Y)
                this.m_max.Y = point.Y;
            if (point.Z > this.m_max.Z)
                this.m_max.Z = point.Z;
        }
        /// <summary>
        /// Feeding in all eight corners gives the same result as feeding in box's min and max,
        /// because each axis keeps only the smallest and largest values seen. A box still in its
        /// default state passes its ±1e6 sentinels through its corners, so extending by it
        /// stretches this box from -1e6 to 1e6 on every axis.
        /// </summary>
        public void Extend(BoundingBox box)
        {
            for (int i = 0; i < 8; i++)
            {
                Extend(box.Corner(i));
            }
        }
        /// <summary>
        /// Returns the two extents lying across a face: sides 0 and 1 use X and Y, 2 and 3 use Z
        /// and Y, and 4 and 5 use X and Z. SideUV scales by the same pairs. For a box of size
        /// (2,3,4), side 2 gives (4,3); any other side number gives zero.
        /// </summary>
        public Vector2 SideWidth(int side)
        {
            switch (side)
            {
                case 0:
                case 1:
                    return new Vector2(this.Width().X, this.Width().Y);
                case 2:
                case 3:
                    return new Vector2(this.Width().Z, this.Width().Y);
                case 4:
                case 5:
                    return new Vector2(this.Width().X, this.Width().Z);
                default:
                    return new Vector2(0, 0);
            }
        }
        /// <summary>
        /// Each face has one fixed component carrying its outward sign: Z is -1 for side 0 and +1
        /// for side 1, X is -1 for 2 and +1 for 3, and Y is +1 for 4 and -1 for 5. These match the
        /// faces Side places corners on. The other two components are 0 or 1 depending on the
        /// corner, so only corner 1 points straight out. For example, side 0 corner 3 is (1,1,-1),
        /// which normalizes to about (0.577,0.577,-0.577).
        /// </summary>
        public Vector3 SideNormal(int side, int corner)
        {
            Vector3 re = new Vector3(0, 0, 0);

            switch (side)
            {
                case 0:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector3(+1, 0, -1);
                            break;
                        case 1:
                            re = new Vector3(0, 0, -1);
                            break;
                        case 2:
                            re = new Vector3(0, +1, -1);
                            break;
                        case 3:
                            re = new Vector3(+1, +1, -1);
                            break;
                    }
                    break;
                case 1:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector3(1, 0, +1);
                            break;
                        case 1:
                            re = new Vector3(0, 0, +1);
                            break;
                        case 2:
                            re = new Vector3(0, 1, +1);
                            break;
                        case 3:
                            re = new Vector3(1, 1, +1);
                            break;
                    }
                    break;
                case 2:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector3(-1, 1, 0);
                            break;
                        case 1:
                            re = new Vector3(-1, 0, 0);
                            break;
                        case 2:
                            re = new Vector3(-1, 0, 1);
                            break;
                        case 3:
                            re = new Vector3(-1, 1, 1);
                            break;
                    }
                    break;
                case 3:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector3(1, 1, 0);
                            break;
                        case 1:
                            re = new Vector3(1, 0, 0);
                            break;
                        case 2:
                            re = new Vector3(1, 0, 1);
                            break;
                        case 3:
                            re = new Vector3(1, 1, 1);
                            break;
                    }
                    break;
                case 4:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector3(0, 1, 1);
                            break;
                        case 1:
                            re = new Vector3(1, 1, 1);
                            break;
                        case 2:
                            re = new Vector3(1, 1, 0);
                            break;
                        case 3:
                            re = new Vector3(0, 1, 0);
                            break;
                    }
                    break;
                case 5:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector3(1, -1, 0);
                            break;
                        case 1:
                            re = new Vector3(0, -1, 0);
                            break;
                        case 2:
                            re = new Vector3(0, -1, 1);
                            break;
                        case 3:
                            re = new Vector3(1, -1, 1);
                            break;
                    }
                    break;
            }
            // Runs even when side or corner is out of range; then the zero vector built above is
            // what gets normalized.
            re.Normalize();
            return re;
        }
        /// <summary>
        /// Chooses a corner of the unit square and scales it by the face's two extents, so results
        /// run from (0,0) up to the face size rather than from 0 to 1. For a box of size (2,3,4),
        /// side 2 corner 3 gives (1,1) times (4,3), which is (4,3).
        /// </summary>
        public Vector2 SideUV(int side, int corner)
        {
            Vector2 re = new Vector2(0, 0);
            switch (side)
            {
                case 0:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector2(1, 0);
                            break;
                        case 1:
                            re = new Vector2(0, 0);
                            break;
                        case 2:
                            re = new Vector2(0, 1);
                            break;
                        case 3:
                            re = new Vector2(1, 1);
                            break;
                    }
                    re *= new Vector2(Width().X, Width().Y);
                    break;
                case 1:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector2(1, 0);
                            break;
                        case 1:
                            re = new Vector2(0, 0);
                            break;
                        case 2:
                            re = new Vector2(0, 1);
                            break;
                        case 3:
                            re = new Vector2(1, 1);
                            break;
                    }
                    re *= new Vector2(Width().X, Width().Y);
                    break;
                case 2:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector2(1, 0);
                            break;
                        case 1:
                            re = new Vector2(0, 0);
                            break;
                        case 2:
                            re = new Vector2(0, 1);
                            break;
                        case 3:
                            re = new Vector2(1, 1);
                            break;
                    }
                    re *= new Vector2(Width().Z, Width().Y);
                    break;
                case 3:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector2(1, 0);
                            break;
                        case 1:
                            re = new Vector2(0, 0);
                            break;
                        case 2:
                            re = new Vector2(0, 1);
                            break;
                        case 3:
                            re = new Vector2(1, 1);
                            break;
                    }
                    re *= new Vector2(Width().Z, Width().Y);
                    break;
                // Side 4 orders its corners differently from the other five sides: corner 0 maps
                // to (0,1) and corner 2 to (1,0).
                case 4:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector2(0, 1);
                            break;
                        case 1:
                            re = new Vector2(1, 1);
                            break;
                        case 2:
                            re = new Vector2(1, 0);
                            break;
                        case 3:
                            re = new Vector2(0, 0);
                            break;
                    }
                    re *= new Vector2(Width().X, Width().Z);
                    break;
                case 5:
                    switch (corner)
                    {
                        case 0:
                            re = new Vector2(1, 0);
                            break;
                        case 1:
                            re = new Vector2(0, 0);
                            break;
                        case 2:
                            re = new Vector2(0, 1);
                            break;
                        case 3:
                            re = new Vector2(1, 1);
                            break;
                    }
                    re *= new Vector2(Width().X, Width().Z);
                    break;
            }
            // An unknown side skips the scaling and returns (0,0). An unknown corner on a known
            // side scales the zero vector, which also gives (0,0).
            return re;
        }
        /// <summary>
        /// Maps a face and one of its four corners to a position through Corner. Side 0 is the
        /// min-Z face, 1 is max Z, 2 is min X, 3 is max X, 4 is max Y and 5 is min Y. The indices
        /// match SideNormal and SideUV. With min (0,0,0) and max (2,3,4), side 0 corner 2 is
        /// Corner(3) = (2,0,0), and SideUV(0,2) is (0,3).
        /// </summary>
        public Vector3 Side(int side, int corner)
        {
            Vector3 re = new Vector3(0, 0, 0);

            switch (side)
            {
                case 0:
                    switch (corner)
                    {
                        case 0:
                            re = Corner(0);
                            break;
                        case 1:
                            re = Corner(1);
                            break;
                        case 2:
                            re = Corner(3);
                            break;
                        case 3:
                            re = Corner(2);
                            break;
                    }
                    break;
                case 1:
                    switch (corner)
                    {
                        case 0:
                            re = Corner(5);
                            break;
                        case 1:
                            re = Corner(4);
                            break;
                        case 2:
                            re = Corner(6);
                            break;
                        case 3:
                            re = Corner(7);
                            break;
                    }
                    break;
                case 2:
                    switch (corner)
                    {
                        case 0:
                            re = Corner(4);
                            break;
                        case 1:
                            re = Corner(0);
                            break;
                        case 2:
                            re = Corner(2);
                            break;
                        case 3:
                            re = Corner(6);
                            break;
                    }
                    break;
                case 3:
                    switch (corner)
                    {
                        case 0:
                            re = Corner(1);
                            break;
                        case 1:
                            re = Corner(5);
                            break;
                        case 2:
                            re = Corner(7);
                            break;
                        case 3:
                            re = Corner(3);
                            break;
                    }
                    break;
                case 4:
                    switch (corner)
                    {
                        case 0:
                            re = Corner(0);
                            break;
                        case 1:
                            re = Corner(1);
                            break;
                        case 2:
                            re = Corner(5);
                            break;
                        case 3:
                            re = Corner(4);
                            break;
                    }
                    break;
                case 5:
                    switch (corner)
                    {
                        case 0:
                            re = Corner(2);
                            break;
                        case 1:
                            re = Corner(3);
                            break;
                        case 2:
                            re = Corner(7);
                            break;
                        case 3:
                            re = Corner(6);
                            break;
                    }
                    break;
            }
            // An out-of-range side or corner returns (0,0,0), wherever the box is.
            return re;
        }
    }
}
