/*
 * Concrete PrefabPool of StatView that adds no behavior of its own.
 */
using Goodies;

namespace Pawnbarian.Presentation
{
	public class StatViewPool : PrefabPool<StatView>
	{
		
	}
}
