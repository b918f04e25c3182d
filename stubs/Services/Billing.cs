// Stand-in for the Android native plug-in's billing (AndroidInAppPurchaseManager and its results),
// plus the iOS StoreKit response type the code names. Purchases answer unpaid unless a test sets isPaidForTests.
using System;
using System.Collections.Generic;

public class GoogleProductTemplate
{
    public string SKU;
    public string title;
    public string price;
    public string priceCurrencyCode;
    public string priceAmountMicros;
}

public class GooglePurchaseTemplate
{
    public string SKU;
}

public class BillingResult
{
    public bool isSuccess;
    public GooglePurchaseTemplate purchase;
}

public class AndroidInventory
{
    public List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
    public List<GooglePurchaseTemplate> purchases = new List<GooglePurchaseTemplate>();

    public bool IsProductPurchased(string SKU)
    {
        return purchases.Exists(p => p.SKU == SKU);
    }
}

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
    // Set only by a test's own call; purchases fail otherwise. The instance (and so this) is dropped on reset.
    public bool isPaidForTests;

    public AndroidInventory inventory = new AndroidInventory();

    private List<string> skus = new List<string>();

    public void addProduct(string SKU)
    {
        if (!skus.Contains(SKU))
        {
            skus.Add(SKU);
        }
    }

    public void loadStore()
    {
        // Setup reports success at once and synchronously here, so only listeners added before the
        // call hear it; real Google Play billing setup answers later and can fail.
        dispatch("on_billing_setup_finished", new BillingResult { isSuccess = true });
    }

    public void retrieveProducDetails()
    {
        inventory.products.Clear();
        foreach (string sku in skus)
        {
            // Every product gets its SKU as title and the same fixed price and currency, whereas
            // the real store returns each product's own listing details.
            inventory.products.Add(new GoogleProductTemplate
            {
                SKU = sku,
                title = sku,
                price = "$0.99",
                priceCurrencyCode = "USD",
                priceAmountMicros = "990000"
            });
        }
        dispatch("on_retrieve_produc_finished", new BillingResult { isSuccess = true });
    }

    public void purchase(string SKU)
    {
        Console.Out.WriteLine("[billing] purchase " + SKU);
        if (!isPaidForTests)
        {
            dispatch("on_product_purchased", new BillingResult { isSuccess = false });
            return;
        }
        GooglePurchaseTemplate bought = new GooglePurchaseTemplate { SKU = SKU };
        inventory.purchases.Add(bought);
        dispatch("on_product_purchased", new BillingResult { isSuccess = true, purchase = bought });
    }

    public void consume(string SKU)
    {
        GooglePurchaseTemplate owned = inventory.purchases.Find(p => p.SKU == SKU);
        if (owned == null)
        {
            dispatch("on_product_consumed", new BillingResult { isSuccess = false });
            return;
        }
        inventory.purchases.Remove(owned);
        dispatch("on_product_consumed", new BillingResult { isSuccess = true, purchase = owned });
    }
}

public class IOSStoreKitResponse
{
    public string productIdentifier;
}
