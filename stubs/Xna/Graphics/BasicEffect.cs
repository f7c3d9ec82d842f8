// Stand-in for XNA 4.0 BasicEffect: plain replacement written for this project. It holds its matrices and flags and has one technique with one pass; applying it draws nothing.
namespace Microsoft.Xna.Framework.Graphics
{
    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device)
            : base(device, new string[0], new string[] { "BasicEffect" })
        {
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool VertexColorEnabled { get; set; }
    }
}
