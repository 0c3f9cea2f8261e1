// Stand-in for the parts of devDept.Geometry and devDept.Eyeshot.Entities (the Eyeshot CAD library,
// Windows-only, not served by any registry) that the mesh code uses.
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>A plane X·x + Y·y + Z·z + D = 0.</summary>
    public class PlaneEquation
    {
        public double X, Y, Z, D;

        public PlaneEquation(double a, double b, double c, double d)
        {
            X = a; Y = b; Z = c; D = d;
        }
    }
}

namespace devDept.Eyeshot.Entities
{
    /// <summary>Eyeshot's bounding-box update of an entity.</summary>
    public static class EntityBoundingBoxExtensions
    {
        /// <summary>
        /// Brings the entity's bounding box up to date. Here the box is computed from the vertices
        /// whenever it is read, so it is always up to date.
        /// </summary>
        public static void UpdateBoundingBox(this Entity entity)
        {
        }
    }
}
