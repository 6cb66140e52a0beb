/*
 * Gathers a crystal by fading its icon while it doubles in size, then cleaning it up.
 */
using System.Collections;
using DG.Tweening;

namespace Pawnbarian.Presentation {
  public class CrystalView : LootPieceView {
    public override IEnumerator Gather(LootBarView lootBarView) {
      Icon.DOFade(0f, 0.5f);
      // The coroutine waits for the 0.5s scale tween, which then starts DelayedCleanUp.
      yield return transform.DOScale(2f, 0.5f).OnComplete(() => StartCoroutine(DelayedCleanUp())).WaitForCompletion();
    }
  }
}
