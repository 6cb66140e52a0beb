/*
 * A CardView pool; CardView.OnDiscarded pushes views back here.
 */
using UnityEngine;
using Goodies;

namespace Pawnbarian.Presentation {
  public class CardViewPool : PrefabPool<CardView> {}
}
