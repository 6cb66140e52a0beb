using Goodies;

namespace Pawnbarian.Presentation
{
    /// <summary>
    /// Pool of LifeItemView instances; all its behaviour comes from PrefabPool.
    /// </summary>
    public class LifeItemViewPool : PrefabPool<LifeItemView> { }
}
