/*
 * Declares closed, serializable subclasses of a generic serialized dictionary, mapping upgrades to
 * images or sprites and traits to particle systems.
 */
using Goodies;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Core
{
    [Serializable] public class ImageByUpgradeType : UnitySerializedDictionary<Upgrade, Image> {}
    [Serializable] public class SpriteByUpgradeType : UnitySerializedDictionary<Upgrade, Sprite> {}
    [Serializable] public class ParticleSystemByTrait : UnitySerializedDictionary<Trait, ParticleSystem> {}
}
