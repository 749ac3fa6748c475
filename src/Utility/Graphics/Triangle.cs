/*
 * Stores a triangle as three parallel three-element arrays of positions, colours and texture
 * coordinates, where index i in each array describes the same vertex. The constructors differ only
 * in which arrays are filled from arguments and which get fresh default Colour and
 * TextureCoordinate objects. GetNormal and GetPlane derive geometry from the points in stored
 * order, so vertex order decides which way the result faces.
 */
using System;

using Cricket.Utility.Maths;

namespace Utility.Graphics
{
    [ Serializable() ]
    public class Triangle
    {
        private Vector3D[] point; // 3 Points
        private Colour[] colour; // 3 Colors
        private TextureCoordinate[] texture; // 3 UVs


        /// <summary>
        /// The array elements are left at their type defaults; set them through Point or A, B and C
        /// before calling GetNormal or GetPlane.
        /// </summary>
        public Triangle()
        {
            point = new Vector3D[3];
            colour = new Colour[3];
            texture = new TextureCoordinate[3];
        }


        public Triangle( Vector3D a, Vector3D b, Vector3D c )
        {
            point = new Vector3D[3];
            point[0] = a;
            point[1] = b;
            point[2] = c;

            colour = new Colour[3];
            colour[0] = new Colour();
            colour[1] = new Colour();
            colour[2] = new Colour();

            texture = new TextureCoordinate[3];
            texture[0] = new TextureCoordinate();
            texture[1] = new TextureCoordinate();
            texture[2] = new TextureCoordinate();
        }


        public Triangle( Vector3D a, Vector3D b, Vector3D c, Colour ca, Colour cb, Colour cc )
        {
            point = new Vector3D[3];
            point[0] = a;
            point[1] = b;
            point[2] = c;

            colour = new Colour[3];
            colour[0] = ca;
            colour[1] = cb;
            colour[2] = cc;

            texture = new TextureCoordinate[3];
            texture[0] = new TextureCoordinate();
            texture[1] = new TextureCoordinate();
            texture[2] = new TextureCoordinate();
        }


        public Triangle( Vector3D a, Vector3D b, Vector3D c, Colour ca, Colour cb, Colour cc, TextureCoordinate ta, TextureCoordinate tb, TextureCoordinate tc )
        {
            point = new Vector3D[3];
            point[0] = a;
            point[1] = b;
            point[2] = c;

            colour = new Colour[3];
            colour[0] = ca;
            colour[1] = cb;
            colour[2] = cc;

            texture = new TextureCoordinate[3];
            texture[0] = ta;
            texture[1] = tb;
            texture[2] = tc;
        }



        /// <summary>
        /// The setters store the caller's array as given; A, B and C then index into it, so an
        /// array shorter than three makes them throw.
        /// </summary>
        public Vector3D[] Point { get { return point; } set { point = value; } }
        public Colour[] Colour { get { return colour; } set { colour = value; } }
        public TextureCoordinate[] Texture { get { return texture; } set { texture = value; } }


        public Vector3D A { get { return point[0]; } set { point[0] = value; } }
        public Vector3D B { get { return point[1]; } set { point[1] = value; } }
        public Vector3D C { get { return point[2]; } set { point[2] = value; } }


        public Vector3D GetNormal()
        {
            // Find Triangle direction (the normal to the plane the triangle is drawn)
            Vector3D A = point[1].Sub( point[0] );
            // Edges from vertex 0 to vertices 1 and 2; these locals shadow the A, B and C
            // properties.
            Vector3D B = point[2].Sub( point[0] );
            // The cross product of the two edges is perpendicular to both, and its direction
            // follows the winding: points (0,0,0), (1,0,0), (0,1,0) give edges (1,0,0) and (0,1,0)
            // and normal (0,0,1), while swapping the last two points gives (0,0,-1).
            Vector3D C = Vector3D.Cross( A, B ).Normalize();

            return C;
        }


        /// <summary>
        /// Gets the plane containing the triangle.
        /// </summary>
        /// <returns>Plane.</returns>
        public Plane GetPlane()
        {
            // Passes the points in stored order, the same order GetNormal uses.
            return new Plane( point[0], point[1], point[2] );
        }
    }
}
