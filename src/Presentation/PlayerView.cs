/*
 * Drives the player's piece view. Bind subscribes to player events and then calls the base
 * UnitView binding. The handlers play FMOD one-shot sounds, punch the sprite toward a hit's
 * direction, glide the view to a new tile's row on moves, and turn the eye trails on once the
 * piece is placed. The damage sound comes from the player's type; the other sounds use fixed event
 * ids.
 */
using System;
using DG.Tweening;
using Goodies;
using Pawnbarian.Core;
using UnityEngine;

namespace Pawnbarian.Presentation
{
    public class PlayerView : UnitView
    {
        [SerializeField] private GameObject[] eyeTrails;
        [SerializeField] private ParticleSystem[] eyeFlashes;

        /// <summary>
        /// FMOD event ids, played with RuntimeManager.PlayOneShot.
        /// </summary>
        private Guid sfxLandMove = new Guid("{0ae67c48-abb4-4e68-bdc5-b9e36370a29c}");
        private Guid sfxDamageShield = new Guid("{e0e420f9-b628-4d57-a254-09ea88da4500}");
        private Guid sfxCantrip = new Guid("{b50f75f9-c034-4ae5-a12c-59ed2e43c4a6}");
        private Guid sfxGraspedDamaged = new Guid("{e3aacaa1-3e18-4fe8-ba1a-d6720668621d}");
        private Guid sfxGraspedMoved = new Guid("{c3687b22-ad36-4caf-ac3f-563d52794356}");
        private Guid sfxDamaged;

        public void Bind(Views views, Player player)
        {
            player.GotDamaged += OnGotDamaged;
            player.GotHitInShield += OnGotHitInShield;
            player.Moved += OnMoved;
            player.TriggeredCantrip += OnTriggeredCantrip;
            player.GraspedDamaged += OnGraspedDamaged;
            player.GraspedMoved += OnGraspedMoved;
            player.ShotArrow += OnShotArrow;
            
            // The type's SfxDamage string is parsed as a Guid; new Guid throws FormatException if
            // the string is not in a Guid format.
            sfxDamaged = new Guid(player.Type.SfxDamage);
            
            base.Bind(views, player);
        }

        void OnGraspedMoved()
        {
            FMODUnity.RuntimeManager.PlayOneShot(sfxGraspedMoved);
        }

        void OnGraspedDamaged()
        {
            FMODUnity.RuntimeManager.PlayOneShot(sfxGraspedDamaged);
        }

        void OnTriggeredCantrip()
        {
            FMODUnity.RuntimeManager.PlayOneShot(sfxCantrip);
        }
        
        void OnGotDamaged(Unit unit, Vector2Int direction)
        {
            FMODUnity.RuntimeManager.PlayOneShot(sfxDamaged);
            Punch(unit, direction);
        }

        void OnGotHitInShield(Unit unit, Vector2Int direction)
        {
            FMODUnity.RuntimeManager.PlayOneShot(sfxDamageShield);
            Punch(unit, direction);
        }

        void OnShotArrow(Tile from, Tile to)
        {
            // Clamped per axis to -1..1 so only the direction counts. Example: from (1,1) to (4,1)
            // gives (3,0), which clamps to (1,0).
            Vector2Int direction = to.Position - from.Position;
            direction.Clamp(-Vector2Int.one, Vector2Int.one);
            
            Punch(to.Unit, direction);
        }
        /// <summary>
        /// Shakes the sprite 60 units along the normalized direction for 0.2 s, then moves it back
        /// to local zero in 0.1 s so no offset is left. A diagonal such as (1,1) normalizes to
        /// about (0.71, 0.71), so every direction travels the same distance.
        /// </summary>
        void Punch(Unit unit, Vector2Int direction)
        {
            DOTween.Sequence()
                    .Append(image.transform.DOPunchPosition(60 * direction.ToVector2().normalized, 0.2f, 10, 1f))
                    .Append(image.transform.DOLocalMove(Vector3.zero, 0.1f));
        }

        protected override void OnMoved(Tile tile)
        {
            Transform t = this.transform;
            // Reparented with worldPositionStays false into the row for the unit's tile y, so
            // local offsets are kept. The tween then moves the view in world space to the target
            // tile's view.
            t.SetParent(boardView.UnitRows[unit.Tile.Position.y], false);
            
            t.DOMove(boardView.ViewsByTile[tile].transform.position, 0.3f, false);
            // Drawn last in its row, above its siblings.
            this.transform.SetAsLastSibling();

            FMODUnity.RuntimeManager.PlayOneShot(sfxLandMove);
        }

        protected override void OnPlaced(Tile tile)
        {
            base.OnPlaced(tile);
            // Eye trails are switched on only after the base placement has run.
            SetEyesActive(true);
        }

        public void SetEyesActive(bool isActive)
        {
            foreach (GameObject trail in eyeTrails)
            {
                trail.SetActive(isActive);
            }
        }
    }
}
