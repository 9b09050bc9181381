/*
 * Enemy of radius 0.25 with its own clone of a loaded animated sprite, playing the idle animation
 * from the moment it joins a scene.
 */
using IxteTia.Escapement;
using IxteTia.Escapement.Components;

namespace IxteTia.Aeternum
{
	class MajinNekoWhite : Enemy
	{
		AnimatedSprite sprite;
		public MajinNekoWhite()
		{
			this.Radius = 0.25f;
			this.sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>(@"Sprites\MajinNekoWhite").Clone(null) as AnimatedSprite;
		}
		
		public override void Added()
		{
			base.Added();
			this.Add(this.sprite);
			this.sprite.Play("Idle");
			this.Scene.MainLayer.Add(this.sprite);
		}
	}
}
