/*
 * A Layer named "Bullets" by default whose Draw hands the camera to BulletManager.Draw.
 */
namespace IxteTia.Escapement.Ballistics
{
    public class BulletLayer : Layer
    {
        public BulletLayer() : base("Bullets")
        {
        }
        public BulletLayer(string name) : base(name)
        {
        }

        public override void Draw(Camera camera)
        {
            BulletManager.Draw(camera);
        }
    }
}
