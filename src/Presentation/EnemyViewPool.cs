/*
 * Pool of reusable EnemyView instances built on Goodies.PrefabPool.
 */
namespace Pawnbarian.Presentation
{
	public class EnemyViewPool : Goodies.PrefabPool<EnemyView> { }
}
