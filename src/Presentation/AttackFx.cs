/*
 * Abstract ScriptableObject for enemy attack effects; subclasses implement Play as a coroutine.
 */
using System.Collections;
using UnityEngine;
using Pawnbarian.Core;

namespace Pawnbarian.Presentation
{
	public abstract class AttackFx : ScriptableObject
	{
		public abstract IEnumerator Play(Views views, Enemy self, Player player, Vector3 direction);
	}
}
