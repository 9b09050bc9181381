/*
 * Enemy whose sprite starts transparent and plays a spawn animation. It fades toward opaque white
 * as SpawnAmount rises, snaps to full white once spawned, and plays a despawn animation on death.
 */
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;
using Microsoft.Xna.Framework;

namespace IxteTia.Aeternum
{
	class MajinNekoRed : Enemy
	{
		AnimatedSprite sprite;
		
		public MajinNekoRed()
		{
			this.Radius = 0.2f;
			this.sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>(@"Sprites\MajinNekoRed").Clone(null) as AnimatedSprite;
		}
		
		public override void Added()
		{
			base.Added();
			this.Add(this.sprite);
			// The transparent start hides the enemy until OnSpawning raises its alpha.
			this.sprite.Color = Color.Transparent;
			this.sprite.Play("Spawn");
			this.Scene.MainLayer.Add(this.sprite);
		}

		public override void OnDeath()
		{
			base.OnDeath();
			this.sprite.Play("Despawn");
		}
		
		public override void OnSpawning()
		{
			base.OnSpawning();
			this.sprite.Color = Color.White * Easing.Transform(Ease.ZeroToOne, this.SpawnAmount);
		}
		
		public override void OnSpawned()
		{
			base.OnSpawned();
			this.sprite.Color = Color.White;
		}
	}
}
