/*
 * Plays an enemy's lightning attack as a coroutine. A bolt spawns at the enemy's tile and points
 * at the player's tile, the thunder sound plays, and the enemy view jolts 20 units along
 * direction. The bolt travels linearly for 0.15 s and the coroutine resumes on arrival. The bolt
 * is destroyed 3 s after it arrives.
 */
using System;
using System.Collections;
using Pawnbarian.Core;
using DG.Tweening;
using FMODUnity;
using UnityEngine;

namespace Pawnbarian.Presentation
{
    public class LightningShot : AttackFx
    {
        public GameObject lightningPrefab;
        private Guid sfxThunder = new Guid("{d5b660d8-231e-4e37-8ec5-6215c35366e6}");
        
        public override IEnumerator Play(Views views, Enemy self, Player player, Vector3 direction)
        {
            Vector3 origin = views.boardView.ViewsByTile[self.Tile].transform.position;
            Vector3 target = views.boardView.ViewsByTile[player.Tile].transform.position;
            Transform lightning = Instantiate(lightningPrefab, views.boardEffectsParent).transform;
            lightning.position = origin;
            lightning.up = target - origin;
            RuntimeManager.PlayOneShot(sfxThunder);
            
            views.boardView.ViewsByUnit[self].transform.DOPunchPosition(20 * direction, 0.15f, 10);
            yield return lightning.DOMove(target, 0.15f).SetEase(Ease.Linear).OnComplete(() => Destroy(lightning.gameObject, 3f))
                .WaitForCompletion();
        }
    }
}
