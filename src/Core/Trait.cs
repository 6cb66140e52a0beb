/*
 * Base asset for enemy traits. The id is "Trait/" plus the asset name and is the key for the
 * localized name; with "Description" appended it is the key for the description. The extra-trigger
 * hooks do nothing by default.
 */
using Lean.Localization;
using UnityEngine;

namespace Pawnbarian.Core
{
    public abstract class Trait : ScriptableObject
    {
        public string Id => "Trait/" + name;
        public virtual bool IsInitiallyActive => true;

        public string DisplayName => LeanLocalization.GetTranslationText(Id);
        public string Description => LeanLocalization.GetTranslationText(Id + "Description");

        public virtual void RegisterExtraTriggers(Game game, Enemy self) { }
        public virtual void UnregisterExtraTriggers(Game game, Enemy self) { }
    }
}
