/*
 * A prefab pool typed to UpgradeItemView, adding nothing to PrefabPool.
 */
using DG.Tweening;
using Goodies;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public class UpgradeItemViewPool : PrefabPool<UpgradeItemView>
    {
    }
}
