/*
 * Asset holding the prefab for one kind of shop item, set in the inspector.
 */
using UnityEngine;

namespace Pawnbarian.Core
{
    public class ShopItemType : ScriptableObject
    {
        [SerializeField] private GameObject prefab;

        public GameObject Prefab { get { return prefab; } private set { prefab = value; } }
    }
}
