using UnityEngine;

public class IAPManager : MonoBehaviour
{
    public static bool PurchaseInProgress { get; private set; }
}
