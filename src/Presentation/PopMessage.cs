/*
 * Abstract message component; each subclass defines what Pop does.
 */
using UnityEngine;

namespace Pawnbarian.Presentation
{
	public abstract class PopMessage : MonoBehaviour
	{
		public abstract void Pop();
	}
}
