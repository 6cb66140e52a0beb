/*
 * Obsolete standalone chain-level picker: the Period and Comma keys step a local level between 0
 * and the number of chains. SetChains shows that many chains, cross-fades the localized chain text
 * and punches the character pivot. It keeps its own level and writes no game state.
 */
using System.Text;
using DG.Tweening;
using Lean.Localization;
using Pawnbarian.Presentation;
using TMPro;
using UnityEngine;

namespace Pawnbarian.Menus
{
	[System.Obsolete]
	public class DifficultyChanger : MonoBehaviour
	{
		[SerializeField]
		Pawnbarian.Presentation.ChainFx[] chains;

		[SerializeField]
		TextMeshProUGUI chainsText;

		[SerializeField]
		Transform characterPivot;

		int currentChainLevel;

		public void IncreaseChainLevel()
		{
			// The level ranges from 0 to chains.Length inclusive, and both ends stop rather than
			// wrap.
			if (currentChainLevel == chains.Length)
			{
				return;
			}

			currentChainLevel++;
			SetChains(currentChainLevel);
		}

		public void DecreaseChainLevel()
		{
			if (currentChainLevel == 0)
			{
				return;
			}

			currentChainLevel--;
			SetChains(currentChainLevel);
		}

		void SetChains(int chainLevel)
		{
			for (int i = 0; i < chainLevel; i++)
			{
				chains[i].Show();
			}

			for (int i = chainLevel; i < chains.Length; i++)
			{
				chains[i].Hide();
			}

			DOTween.Kill(chainsText);
			// The text fades out over 0.2 s, is swapped by the callback at the midpoint, then
			// fades back in.
			DOTween.Sequence()
				.Append(chainsText.DOFade(0f, 0.2f))
				.AppendCallback(() => SetChainText(chainLevel))
				.Append(chainsText.DOFade(1f, 0.2f));

			// All chains turn gold only at the top level.
			if (chainLevel == chains.Length)
			{
				foreach (var chain in chains)
				{
					chain.ColorGold();
				}
			}
			else
			{
				foreach (var chain in chains)
				{
					chain.ColorBase();
				}
			}

			// Punch strength grows with level, e.g. level 3 gives 15 degrees about the z axis.
			characterPivot.DOBlendablePunchRotation(chainLevel * 5 * Vector3.forward, 0.3f);
		}

		void SetChainText(int chainLevel)
		{
			var sb = Strings.StringBuilder;
			sb.Clear();

			sb.Append("<style=\"H1\">");
			sb.Append(LeanLocalization.GetTranslationText($"Chain/{chainLevel}"));
			sb.Append("</style>");
			sb.AppendLine();

			sb.Append(LeanLocalization.GetTranslationText($"Chain/{chainLevel}Description"));

			chainsText.text = sb.ToString();

			if (chainLevel == chains.Length)
			{
				chainsText.color = Colors.Gold;
			}
			else
			{
				chainsText.color = Colors.White;
			}
		}

		void Update()
		{
		    if (Input.GetKeyDown(KeyCode.Period))
		    {
				IncreaseChainLevel();
		    }

		    if (Input.GetKeyDown(KeyCode.Comma))
		    {
				DecreaseChainLevel();
		    }
		}
	}
}
