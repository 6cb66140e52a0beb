/*
 * Keeps one component alive across scene loads to carry the values a restarted game begins with.
 * The first instance to wake becomes the shared one, and any later copy destroys its own
 * GameObject.
 */
namespace Pawnbarian
{
    using UnityEngine;

    public class GameRestarter : MonoBehaviour
    {
        public static GameRestarter instance;

        public RestartTarget restartTarget;
        public string playerTypeId;
        public string dungeonId;
        public int chain;
        public InputMethodSwapper.InputMethod inputMethod;

        private void Awake()
        {
            if (instance == null)
            {
                DontDestroyOnLoad(this);
                instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
