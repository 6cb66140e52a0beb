/*
 * Fills in a purchase screen. Once on Awake and again each time the screen shows, it asks the
 * game's IAP for the product "pawnbarian", toggles two object groups by whether it was found, and
 * sets Lean Localization tokens for the screen's text. With a product, PRICE gets the store price.
 * Without one, ICON and STORE are set for a message naming the platform's store. The three public
 * methods choose which menu screen this one returns to.
 */
using Lean.Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Pawnbarian.Menus
{
    public class BuyGame : MonoBehaviour
    {
        [SerializeField] MenuScreen thisScreen;
        [SerializeField] MenuScreen mainMenu;
        [SerializeField] MenuScreen characterSelect;
        [SerializeField] MenuScreen dungeonSelect;
        [SerializeField] List<GameObject> purchaseOKObjects;
        [SerializeField] List<GameObject> purchaseNotOKObjects;

        private void Awake()
        {
            // The subscription refreshes the info whenever the screen reappears, and the direct
            // call covers the state before the first Showing event.
            thisScreen.Showing += SetInfo;
            SetInfo();
        }

        private void SetInfo()
        {
            var product = Game.instance.iap.GetProduct("pawnbarian");
            // A null product sends the screen to the not-available layout, and PRICE is then left
            // untouched.
            if (product != null)
                SetPurchaseOK(product);
            else
                SetPurchaseNotOK();
        }

        private void SetPurchaseOK(Product product)
        {
            foreach (var obj in purchaseOKObjects)
            {
                obj.SetActive(true);
            }
            foreach (var obj in purchaseNotOKObjects)
            {
                obj.SetActive(false);
            }

            // localizedPriceString comes from the store's metadata, already formatted in the
            // player's currency.
            LeanLocalization.SetToken("PRICE", product.metadata.localizedPriceString);
        }

        private void SetPurchaseNotOK()
        {
            foreach (var obj in purchaseOKObjects)
            {
                obj.SetActive(false);
            }
            foreach (var obj in purchaseNotOKObjects)
            {
                obj.SetActive(true);
            }

            LeanLocalization.SetToken("ICON", "<nobr>(´Д ` ;)</nobr>");
            // Only iOS and Android set STORE; on any other platform the token keeps whatever value
            // it held before.
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    LeanLocalization.SetToken("STORE", "App Store");
                    break;
                case RuntimePlatform.Android:
                    LeanLocalization.SetToken("STORE", "Google Play");
                    break;
            }
        }

        /// <summary>
        /// Each setter records a different screen as the way back; being public and parameterless,
        /// they can be hooked to UI events.
        /// </summary>
        public void SetPreviousMainMenu()
        {
            thisScreen.SetPreviousMenuScreen(mainMenu);
        }

        public void SetPreviousCharacterSelect()
        {
            thisScreen.SetPreviousMenuScreen(characterSelect);
        }

        public void SetPreviousDungeonSelect()
        {
            thisScreen.SetPreviousMenuScreen(dungeonSelect);
        }
    }
}
