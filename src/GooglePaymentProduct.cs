/*
 * Holds one store product's listing fields and builds a product from a comma-separated line whose
 * fields come in a fixed order, deriving the display price from the currency symbol and price.
 */
using UnityEngine;

public class GooglePaymentProduct {
    public string productIdentifier;
    public string publishedState;
    public string purchaseType;
    public bool autoTranslate;
    public string title;
    public string description;
    public bool autoFillPrice;
    public string price;
    public string currencySymbol;
    public string formattedPrice;

    public override string ToString() {
        return string.Format("<GooglePaymentProduct>\nID: {0}\nPublished State: {1}\nPurchase Type: {2}\nAuto Translate: {3}\nTitle: {4}\nDescription: {5}\nAuto Fill Price: {6}\nPrice: {7}\nFormatted Price: {8}", 
                             productIdentifier, publishedState, purchaseType, autoTranslate, title, description, autoFillPrice, price, formattedPrice);
    }

    /// <summary>
    /// Needs at least nine non-empty fields, or indexing throws; the two flag fields must read true
    /// or false, or bool.Parse throws.
    /// </summary>
    public static GooglePaymentProduct productFromText(string text) {
        GooglePaymentProduct output = new GooglePaymentProduct();
        // Dropping empty entries shifts every later field down one place, and a comma inside a
        // title or description splits it into extra fields.
        string[] items = text.Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries); // first one is empty - none configured
        output.productIdentifier = items[0];
        output.publishedState = items[1];
        output.purchaseType = items[2];
        output.autoTranslate = bool.Parse(items[3]);
        output.title = items[4];
        output.description = items[5];
        output.autoFillPrice = bool.Parse(items[6]);
        output.price = items[7];
        output.currencySymbol = items[8];
        // For example, symbol "$" and price "0.99" give "$0.99".
        output.formattedPrice = string.Format("{0}{1}", output.currencySymbol, output.price);
        return output;
    }
}
