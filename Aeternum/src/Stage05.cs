/*
 * Stage whose script just waits four seconds before finishing; the constructor stops the music,
 * creates its wait helpers and forces a garbage collection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
	class Stage05 : Stage
	{
		WaitForSeconds Wait;
		BossPhaseWait BossWait;
		Greytail greytail;

		public Stage05()
		{
			AudioManager.StopMusic();

			Wait = new WaitForSeconds();
			BossWait = new BossPhaseWait();

			System.GC.Collect();
		}

		public override IEnumerator<IInstruction> Script()
		{
            yield return Wait[4];
		}
	}
}
