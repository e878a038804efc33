/*
 * Runs in-app gem purchases through Unity IAP, with the game server checking each receipt. Start
 * waits for content and the profile, registers every SKU as a consumable and initializes the
 * store. OnInitialized keeps the controller and hands SKU ids to the shop buttons. A click starts
 * a purchase, ProcessPurchase sends the receipt and holds the transaction pending, and
 * OnValidateAnswer confirms it, clears the static PurchaseInProgress flag and shows the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using Lanes;
using ServiceMessages;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour, IStoreListener
{
    public static bool PurchaseInProgress { get; private set; }

    IStoreController controller;
    Product pending;

    public ProductCollection productCollection
    {
        get { return controller == null ? null : controller.products; }
    }

    IEnumerator Start()
    {
        while (!Content.Downloaded || !PlayerProfile.IsLoaded)
            yield return null;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var sku in Content.SKUs.Values)
            builder.AddProduct(sku.id, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    void OnDestroy()
    {
        if (ClientSession.instance != null)
            ClientSession.instance.OnMessage -= OnValidateAnswer;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        var skus = new List<string>(Content.SKUs.Keys);
        var buttons = FindObjectsOfType<ShopGemsButton>();
        // Buttons and SKU ids are paired by index; buttons beyond the SKU count, and SKUs beyond
        // the button count, are left out.
        for (int i = 0; i < buttons.Length && i < skus.Count; i++)
            buttons[i].Initialize(skus[i]);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogWarning("IAP initialization failed: " + error);
    }

    public void OnPurchaseClicked(string id)
    {
        // The flag is static, so only one purchase runs at a time across instances.
        if (controller == null || PurchaseInProgress)
            return;
        PurchaseInProgress = true;
        Messenger<IAPpopups.states, int, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.WAITING, 0, string.Empty);
        controller.InitiatePurchase(id);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        pending = e.purchasedProduct;
        // Removing the handler before adding it keeps a single subscription when several purchases
        // are processed.
        ClientSession.instance.OnMessage -= OnValidateAnswer;
        ClientSession.instance.OnMessage += OnValidateAnswer;
        ClientSession.instance.Send(Model.Shop.VALIDATE_RECEIPT, pending.definition.id, pending.receipt);
        // Pending keeps the transaction open in the store until ConfirmPendingPurchase is called
        // after the server replies.
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        PurchaseInProgress = false;
        Messenger<IAPpopups.states, int, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.FAIL, 0, reason.ToString());
    }

    void OnValidateAnswer(Message m)
    {
        if (m.Type != Model.Shop.VALIDATE_RECEIPT)
            return;
        ClientSession.instance.OnMessage -= OnValidateAnswer;
        // The purchase is confirmed on both outcomes. Field 0 of the reply tells whether the
        // receipt was accepted, and field 1 holds a text key that is shown on failure.
        controller.ConfirmPendingPurchase(pending);
        PurchaseInProgress = false;

        if (!m.GetBoolean(0))
        {
            Messenger<IAPpopups.states, int, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.FAIL, 0, InGame.Utils.LocUtils.Localize(m.GetString(1)));
            return;
        }

        var sku = Content.SKUs[pending.definition.id];
        // The SKU's items name a bundle, and that bundle's gem count is shown in the success
        // popup.
        int gems = Content.Bundles[sku.items].gems;
        PlayerProfile.Instance.data.has_purchased = true;
        Messenger<IAPpopups.states, int, string>.Broadcast(MessengerEventsEnum.SHOW_IAP_POPUP, IAPpopups.states.SUCCED, gems, string.Empty);
        Messenger.Broadcast(MessengerEventsEnum.GEMS_PURCHASED);
        ClientSession.instance.Send("ProfileRequest");
    }
}
