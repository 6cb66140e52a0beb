/*
 * Presents loot. It turns LootManager events into pooled gold and crystal icons, placed in the
 * loot bar or on board tiles, and animates each piece when it is popped or gathered. It also keeps
 * the gold counter in step with the player and fades the next-floor notice in and out around
 * shopping. Bind must run first because it caches the game, loot manager, player and board view
 * that every handler reads. Each spawned piece is recorded in viewByLootPiece, so a piece must be
 * spawned before it can be popped or gathered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Goodies;
using Pawnbarian.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Pawnbarian.Presentation
{
    public class LootBarView : MonoBehaviour
    {
        [SerializeField] private LootViewPool goldViewPool;
        [SerializeField] private LootViewPool crystalViewPool;
        [SerializeField] private HorizontalLayoutGroup lootLayoutGroup;
        [SerializeField] private Image goldBag;
        [SerializeField] private Transform boardGoldParent;
        [SerializeField] private TextMeshProUGUI nextFloorInfo;

        private BoardView boardView;
        private LootManager lootManager;
        private Player player;
        private Game game;

        [field: SerializeField] public TextMeshProUGUI GoldCount { get; private set; }
        /// <summary>
        /// Random factor from 1 to 3, drawn again on each gold calculation, that sets how fast icon
        /// heights wave along the row in OnSpawnedLootGold.
        /// </summary>
        private float periodMultiplier;

        public void Bind(Game game, Views views)
        {
            this.game = game;
            lootManager = game.LootManager;
            player = game.Player;
            boardView = views.boardView;

            lootManager.GoldAmountCalculated += OnGoldAmountCalculated;
            lootManager.SpawnedLootGold += OnSpawnedLootGold;
            lootManager.SpawnedBoardGold += OnSpawnedBoardGold;
            lootManager.SpawnedLootCrystal += OnSpawnedLootCrystal;
            lootManager.PoppedPiece += OnPoppedPiece;
            lootManager.GatheredPiece += OnGatheredPiece;

            player.GainedGold += OnChangedGold;
            player.LostGold += OnChangedGold;
            // Called once here so the counter shows the current gold right after binding, before
            // any gain or loss event arrives.
            OnChangedGold();

            game.StartingShopping += OnStartingShopping;
            game.FinishedShopping += OnFinishedShopping;
        }

        void OnGoldAmountCalculated()
        {
            // Tightens the spacing once the bar holds more than 9 gold, spreading 50 units of
            // overlap over all pieces. Example: Gold 19 gives max(0,10)*50 = 500, and 500/19 ≈
            // 26.3, so spacing ≈ 3 - 26.3 = -23.3. Gold 9 or less keeps spacing 3.
            float extraSpacing = -((Mathf.Max(0, lootManager.Gold - 9) * 50) / (float) lootManager.Gold);

            lootLayoutGroup.spacing = 3f + extraSpacing;
            LayoutRebuilder.MarkLayoutForRebuild(lootLayoutGroup.GetComponent<RectTransform>());
            
            periodMultiplier = Random.Range(1f, 3f);
        }

        void OnChangedGold()
        {
            GoldCount.text = player.Gold.ToString();
            Vector3 punch = new Vector3(0.2f, -0.1f, 0f);
            // Squash and stretch on the bag: it scales by (0.2, -0.1) over 0.15 s and the second
            // yoyo loop undoes it. DOBlendableScaleBy adds to a scale tween that is already
            // running, so quick gold changes stack.
            goldBag.transform.DOBlendableScaleBy(punch, 0.15f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
        }

        void OnSpawnedLootGold(Gold gold, int index)
        {
            LootPieceView view = goldViewPool.Pop();
            view.transform.SetParent(goldViewPool.transform);
            // Put last so the newest gold appears at the end of the row.
            view.transform.SetAsLastSibling();
            view.Pool = goldViewPool;
            view.PopIn();
            
            RectTransform rectTransform = view.GetComponent<RectTransform>();
            // Height follows a sine over the spawn index, 80 ± 30, so it stays between 50 and 110.
            // Example: index 0 gives 80; with periodMultiplier 2, index 1 gives 80 + 30·sin 2 ≈
            // 107.
            var y = 80 + 30 * Mathf.Sin(index * periodMultiplier);
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, y);
            // The integer Random.Range leaves out its upper bound, so the tilt is a whole number
            // of degrees from -10 to 9.
            rectTransform.localEulerAngles = new Vector3(0f, 0f, Random.Range(-10, 10));

            viewByLootPiece[gold] = view;
        }
        
        void OnSpawnedBoardGold(Gold gold, Tile tile)
        {
            LootPieceView view = goldViewPool.Pop();
            Transform t = view.transform;
            view.Pool = goldViewPool;
            t.SetParent(boardGoldParent);
            // Placed at the world position of the tile's view, so the board view must already hold
            // a view for this tile.
            t.position = boardView.ViewsByTile[tile].transform.position;

            viewByLootPiece[gold] = view;
        }

        void OnSpawnedLootCrystal(Crystal crystal)
        {
            LootPieceView view = crystalViewPool.Pop();
            view.transform.SetAsLastSibling();
            view.Pool = crystalViewPool;
            view.PopIn();
            viewByLootPiece[crystal] = view;
        }

        void OnPoppedPiece(LootPiece piece)
        {
            // Throws KeyNotFoundException if the piece was never recorded by one of the spawn
            // handlers.
            viewByLootPiece[piece].PopOut();
        }
        
        void OnGatheredPiece(LootPiece piece)
        {
            // Runs as a coroutine so the gain is applied only after the gather animation ends.
            StartCoroutine(GainPieceAfterAnimation(piece));
        }

        IEnumerator GainPieceAfterAnimation(LootPiece piece)
        {
            viewByLootPiece[piece].transform.SetParent(boardGoldParent);
            
            yield return viewByLootPiece[piece].Gather(this);

            // LootManager applies the piece only after Gather finishes; the dictionary entry is
            // left in place.
            lootManager.Gain(piece);
        }

        /// <summary>
        /// Maps each spawned gold or crystal piece to its view. The spawn handlers fill it and the
        /// pop and gather handlers read it.
        /// </summary>
        private Dictionary<LootPiece, LootPieceView> viewByLootPiece = new Dictionary<LootPiece, LootPieceView>();

        void OnStartingShopping()
        {
            // Only shop phases show the notice; otherwise the text is left as it is.
            if(!game.IsShop)
                return;
            
            // The tokens are set before the translation is fetched so the text can insert them.
            // FLOOR is one-based: FloorIndex 2 shows 3.
            Lean.Localization.LeanLocalization.SetToken("FLOOR", (game.FloorIndex + 1).ToString());
            Lean.Localization.LeanLocalization.SetToken("FLOORS", game.Dungeon.FloorCount.ToString());
            nextFloorInfo.text = game.IsFloorNormal 
                ? Lean.Localization.LeanLocalization.GetTranslationText("Main/NextFloorInfo")
                : Lean.Localization.LeanLocalization.GetTranslationText("Main/NextFloorInfoFinal");
            
            
            // Stops any running fade without completing it, so the 2 s fade in starts from the
            // current alpha.
            nextFloorInfo.DOKill(false);
            nextFloorInfo.DOFade(1f, 2f);
        }
        void OnFinishedShopping()
        {
            nextFloorInfo.DOKill(false);
            nextFloorInfo.DOFade(0f, 1f);
        }
    }
}
