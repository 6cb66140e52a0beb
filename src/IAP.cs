/*
 * Wraps a Unity IAP store controller and extension provider so the game can look up products,
 * start purchases and restore earlier purchases. GetProduct and Buy both read the controller's
 * product collection, and Buy also needs the extension provider to be set. Restore picks the Apple
 * or Google Play extension from the runtime platform and the purchasing module's app store, and
 * passes OnRestored as the callback.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAP 
{
    #region Fields

    private const string fullGameID = "pawnbarian";

    private IStoreController controller = null;
    private IExtensionProvider extensions = null;

    #endregion

    #region Properties

    /// <summary>
    /// Buy goes ahead only when both references are set, while GetProduct checks only the
    /// controller.
    /// </summary>
    private bool IsInitialized => controller is not null && extensions is not null;

    #endregion

    #region Methods

    public Product GetProduct(string id)
    {
        // Returns null with a warning when there is no controller or product collection, or when
        // the id is null or empty. Otherwise it returns what WithID gives.
        if (controller is null ||
            controller.products is null ||
            string.IsNullOrEmpty(id))
        {
            Debug.LogWarning("[IAP.GetProduct] Failed");
            return null;
        }
        return controller.products.WithID(id);
    }
    public void Buy(string productId)
    {
        if (!IsInitialized)
        {
            Debug.LogWarning("[IAP.Buy] Not initialized");
            return;
        }
        Product product = controller.products.WithID(productId);
        // If the id matches no product, or the store reports the product as unavailable, only a
        // warning is logged and no purchase starts.
        if (product is not null && product.availableToPurchase) 
        {
            controller.InitiatePurchase(product);
        } else {
            Debug.LogWarning("[IAP.Buy] Cancelled");
        }
    }

    /// <summary>
    /// Non-consumable purchases need restoring.
    /// However, Google Play only restores purchases per installation-signing pair.
    /// 
    /// Hence, we recommend restoring purchases once between reinstalls (just to be safe).
    /// </summary>
    public void Restore()
    {
        AppStore appStore = StandardPurchasingModule.Instance().appStore;
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                extensions.GetExtension<IAppleExtensions>().RestoreTransactions(OnRestored);
                break;

            // On Android, restoring runs only when the module targets Google Play. Other stores
            // and platforms fall through without restoring.
            case RuntimePlatform.Android when appStore == AppStore.GooglePlay:
                extensions.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(OnRestored);
                break;
        }
    }
    private void OnRestored(bool isSuccess) {}

    #endregion
}
