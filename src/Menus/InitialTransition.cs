/*
 * Fades an image to transparent over half a second when the scene starts.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
    public class InitialTransition : MonoBehaviour
    {
        [SerializeField] Image image;
        void Start()
        {
            image.DOFade(0, 0.5f);
        }
    }
}
