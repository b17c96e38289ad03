using Microsoft.Xna.Framework;

namespace VoxyEngine
{
    /// <summary>
    /// One cube of a voxel space. A class, so that changing a voxel met in a foreach changes the
    /// voxel itself. position is its cell in the space; it turns fractional once the voxel flies as
    /// debris with a velocity.
    /// </summary>
    public class Voxel
    {
        public Vector3 position;
        public Color color;
        public Color originalColor;
        public Vector3 velocity;

        public Voxel(Vector3 position, Color color)
        {
            this.position = position;
            this.color = color;
            originalColor = color;
        }

        public Voxel(Voxel source)
        {
            position = source.position;
            color = source.color;
            originalColor = source.originalColor;
            velocity = source.velocity;
        }
    }
}
