/*
 * Holds a purchase receipt's JSON and signature, returned as a two-item array in that order.
 */
using UnityEngine;

public struct GooglePurchaseReceiptPayload
{
    public string json;
    public string signature;

    public string[] toArrayString()
    {
        return new string[2] { json, signature };
    }
}
